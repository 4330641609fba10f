/*
 * Plays a brief shrink-and-return animation on a transform: BloopEvent starts it, and Update then
 * scales toward scale times the rest size over BLOOP_DURATION seconds and back again. Two flags
 * mark the shrink and grow phases, which share one timer, and EndCurrentBloop snaps the transform
 * back to the rest scale it captured.
 */
using UnityEngine;

public partial class BloopAnimation : MonoBehaviour
{
	static float BLOOP_DURATION = .1f;
	static float BLOOP_SCALE = .9f;

	public static void StopBlooping(GameObject gameObject)
	{
		BloopAnimation m_BloopAnimation = gameObject.GetComponent<BloopAnimation>();
		if(m_BloopAnimation == null)
			return;
		m_BloopAnimation.EndCurrentBloop();	
	}

	public static void StartBloop(GameObject gameObject, float scale)
	{	
		BloopAnimation m_BloopAnimation = gameObject.GetComponent<BloopAnimation>();
		if(m_BloopAnimation == null)
			return;
		m_BloopAnimation.BloopEvent(scale);	
	}

	public static void StartBloop(GameObject gameObject)
	{	
		StartBloop(gameObject, BLOOP_SCALE);
    }

	public void BloopEvent(float scale)
	{
		if(m_BloopIn)
			return;

		if(m_TransformToBloop == null)
			m_TransformToBloop = transform;

		UIButtonBloop.StopBlooping(m_TransformToBloop.gameObject);
		ZoopAnimation.StopZooping(m_TransformToBloop.gameObject);

		if(m_BloopOut)
		{
			m_BloopOut = false;
			// A press during the grow phase resumes the shrink at the matching point so the size
			// doesn't jump: with 0.1 s duration and 0.03 s grown back, the shrink resumes at 0.07
			// s.
			m_Timer = Mathf.Max(0f, BLOOP_DURATION - m_Timer);
		}
		else
		{
			// The rest scale is captured only when idle, so a shrunken size never becomes the new
			// rest size.
			m_LocalScale = m_TransformToBloop.localScale;	
			m_Timer = 0f;
		}

		m_BloopIn = true;

		m_BloopScale = scale;
	}

	public void BloopEvent()
	{
		BloopEvent(BLOOP_SCALE);
	}

	void Update () 
	{
		if(m_BloopIn)
		{
			// Unscaled time keeps the animation running while Time.timeScale is zero.
			m_Timer += Time.unscaledDeltaTime;
			m_TransformToBloop.localScale = Vector3.Lerp(m_LocalScale, m_LocalScale * m_BloopScale, m_Timer / BLOOP_DURATION);

			// Vector3.Lerp clamps its fraction to 1, so a frame that overshoots the duration still
			// lands exactly on the target scale.
			if(m_Timer > BLOOP_DURATION)
			{
				m_BloopIn = false;
				m_BloopOut = true;
				m_Timer = 0f;
			}
		}
		else if(m_BloopOut)
		{
			m_Timer += Time.unscaledDeltaTime;
			m_TransformToBloop.localScale = Vector3.Lerp(m_LocalScale * m_BloopScale, m_LocalScale, m_Timer / BLOOP_DURATION);

			if(m_Timer > BLOOP_DURATION)
			{
				m_BloopOut = false;
				m_Timer = 0f;
			}
		}
	}

	void EndCurrentBloop()
	{
		if(!m_BloopIn && !m_BloopOut)
			return;

		m_BloopIn = false;
		m_BloopOut = false;

		m_TransformToBloop.localScale = m_LocalScale;
	}
}
