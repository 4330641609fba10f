/*
 * Moves this object from its recorded origin toward m_Target along an arc after a delay, with
 * optional rotation and a curve-driven scale, advancing each Update while m_Zinging is set. Start
 * records the origin transform, and ZingEvent resets to it and starts a run. A finished run
 * invokes m_OnComplete and then destroys the object or stops; looping runs wrap the timer instead.
 */
using DG.Tweening;
using UnityEngine;

public partial class Zinger : MonoBehaviour
{
	public void SetOriginPosition(Vector3 position)
	{
		// During a run the new origin only affects later frames, not the current position.
		if (!m_Zinging)
		{
			transform.position = position;
		}
		m_OriginPosition = position;
	}

	public void ResetEvent()
	{
		if (m_Initialized)
		{
			m_Timer = 0.0f;
			m_Zinging = false;
			transform.position = m_OriginPosition;
			transform.rotation = m_OriginRotation;
			transform.localScale = m_OriginScale;
		}
	}
	
	public void ZingEvent()
	{
		ResetEvent();
		m_Zinging = true;
	}
	
	private void Initialize()
	{
		m_OriginPosition = transform.position;
		m_OriginRotation = transform.rotation;
		m_OriginScale = transform.localScale;
		m_Initialized = true;
	}
	
	private void Start()
	{
		Initialize();
		if (m_ZingOnEnable)
		{
			ZingEvent();
		}
	}
	
	private void OnEnable()
	{
		if (m_Initialized && m_ZingOnEnable)
		{
			ZingEvent();
			// Applies a frame at once after enabling instead of waiting for the next Update.
			Update();
		}
	}

	private void Update()
	{
		if (!m_Zinging)
		{
			return;
		}

		m_Timer += Time.deltaTime;

		if (m_Timer < m_Delay)
		{
			return;
		}
		
		float animationTimer = m_Timer - m_Delay;
		float t = m_AnimationCurve.Evaluate(Mathf.Clamp01(animationTimer / m_AnimationDuration));

		transform.position = Core.Util.LerpArc2(m_OriginPosition, m_Target.position, m_AnimationArc, t);

		if (m_AnimateRotation)
		{
			transform.rotation = Quaternion.Slerp(m_OriginRotation, m_Target.rotation, t);
		}

		transform.localScale = m_OriginScale * Mathf.LerpUnclamped(m_StartScale, m_EndScale, t);

		if (m_Loop)
		{
			// Wrapping by delay plus duration replays the delay on each loop; with delay 0.5 and
			// duration 1, a timer of 1.6 becomes 0.1.
			m_Timer %= m_AnimationDuration + m_Delay;
		}
		else if(animationTimer > m_AnimationDuration)
		{
			m_OnComplete.Invoke();
			if (m_DestroyOnComplete)
			{
				Destroy(gameObject);
			}
			else
			{
				m_Zinging = false;
			}
		}
	}
}
