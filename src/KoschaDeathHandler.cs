/*
 * Runs a two-stage death for a character that has a main model and a second-stage model. Dying
 * burns or fades the main model out while the second model fades in and takes over; reviving
 * reverses this. StartDeath and UndoDeath set which animator the parent BattleChar and
 * ActionStateHandler use, and both reset m_BurnTimer. Update then crossfades the two renderers
 * until that timer passes m_BurnDuration, moving status effects to whichever model remains. Update
 * also spawns the death effect after m_DeathFXDelay while dead, and the revive effect after
 * m_ReviveFXDelay while reviving.
 */
using UnityEngine;

public partial class KoschaDeathHandler : MonoBehaviour {
	public bool IsDying()
	{
		bool isDeathPlaying = false;
		if (m_DeathFX != null)
		{
			foreach (var particle in m_DeathFX.GetComponentsInChildren<ParticleSystem>())
			{
				// Any single playing particle system marks the effect as playing.
				isDeathPlaying = particle.isPlaying ? true : isDeathPlaying;
			}
		}

		// Also true while m_BurnTimer has not passed m_BurnDuration, which includes the revive
		// crossfade.
		return isDeathPlaying || (m_BurnTimer <= m_BurnDuration);
	}

    public bool IsDead()
    {
        return m_Dead;
    }

	public void StartDeath()
	{
		m_Dead = true;
		m_TriggeredDeathFX = false;
		m_BurnTimer = 0;
		m_DeathTimer = 0;

		// Switch to second stage stuff
		m_BattleChar.SetAnimator(m_SecondStageAnimator);
		m_ActionStateHandler.SetAnimator(m_SecondStageAnimator);

		// Turn off stuff
		StatusEffects.HideEffects(m_MainAnimator.gameObject); // Hide all status effects
		m_MainAnimator.SetBool(BattleChar.ANIMATOR_BOOL_CHARGINGUP, false); // don't want to be stuck charging up

		if (m_ReviveFX != null)
		{ Destroy(m_ReviveFX); }

		foreach (var ps in GetComponentsInChildren<ParticleSystem>())
		{
			ps.Stop();
		}
	}

	// Called to revive us
	public void UndoDeath()
	{
		// A call made while not dead does nothing.
		if (!m_Dead)
		{ return; }

		m_Reviving = true;
		m_Dead = false;
		m_BurnTimer = 0;

		// Switch back to first stage stuff
		m_BattleChar.SetAnimator(m_MainAnimator);
		m_ActionStateHandler.SetAnimator(m_MainAnimator);

		StatusEffects.HideEffects(m_SecondStageAnimator.gameObject); // Hide all status effects
		// The main model is reactivated because the death crossfade deactivated it.
		m_MainAnimator.gameObject.SetActive(true);
		m_BattleChar.SetAnimatorDead(false);
		m_BattleChar.TriggerAnimatorBuff();
		m_SecondStageAnimator.SetBool(BattleChar.ANIMATOR_BOOL_DEAD, false);

		// Clean up stuff
		if (m_DeathFX != null)
		{ Destroy(m_DeathFX); }

		foreach (var ps in GetComponentsInChildren<ParticleSystem>())
		{
			ps.Play();
		}
	}

	private void Start()
	{
		// Both components are looked up from parents here, so StartDeath and UndoDeath rely on
		// Start having run.
		m_BattleChar = GetComponentInParent<BattleChar>();
		m_ActionStateHandler = GetComponentInParent<ActionStateHandler>();
	}

	private void TriggerDeathFX()
	{
		m_TriggeredDeathFX = true;
		if (m_DeathFXPrefab == null)
		{ return; }
		
		if (m_DeathFX != null)
		{ Destroy(m_DeathFX); }

		Singleton<AudioManager>.Instance.PlaySoundAndForget("cx_vanish", false);
		m_DeathFX = Instantiate(m_DeathFXPrefab);
		float lifetime = 0;
		foreach (var ps in m_DeathFX.GetComponentsInChildren<ParticleSystem>())
		{
			// The effect's lifetime is the longest startLifetime among its particle systems, or 0
			// if it has none.
			lifetime = Mathf.Max(ps.startLifetime, lifetime);
		}
		Destroy(m_DeathFX, lifetime);

		if (m_DeathFXParent != null)
		{ m_DeathFX.transform.position = m_DeathFXParent.position; }
		else
		{ m_DeathFX.transform.position = this.transform.position; }
		m_DeathFX.transform.rotation = this.transform.rotation;
	}

	private void TriggerReviveFX()
	{
		if (m_ReviveFXPrefab == null)
		{ return; }

		if (m_ReviveFX != null)
		{ Destroy(m_ReviveFX); }

		m_ReviveFX = Instantiate(m_ReviveFXPrefab);
		float lifetime = 0;
		foreach (var ps in m_ReviveFX.GetComponentsInChildren<ParticleSystem>())
		{
			lifetime = Mathf.Max(ps.startLifetime, lifetime);
		}
		Destroy(m_ReviveFX, lifetime);

		if (m_ReviveFXParent != null)
		{ m_ReviveFX.transform.position = m_ReviveFXParent.position; }
		else
		{ m_ReviveFX.transform.position = this.transform.position; }
		m_ReviveFX.transform.rotation = this.transform.rotation;
	}

	private void BurnOrFade(SkinnedMeshRenderer skinnedMeshRenderer, float delta)
	{
		// Materials with a _Burn property get a burn of 1 - delta, so a delta of 1 shows the model
		// fully. Other materials get a color rebuilt from delta by Core.Util.NewColor.
		foreach (var mat in skinnedMeshRenderer.materials)
		{
			if (mat.HasProperty("_Burn"))
			{ mat.SetFloat("_Burn", 1 - delta); }
			else
			{ mat.color = Core.Util.NewColor(mat.color, delta); }
		}
	}

	private void Update()
	{
		if (m_Dead && m_BurnTimer <= m_BurnDuration)
		{
			m_BurnTimer += Time.deltaTime;
			// Death crossfade example, with m_BurnDuration 2 and m_StageTwoIntroDelay 0.5. At a
			// timer of 1, the main model gets 0.5 and the second model gets 0.5 / 1.5, about 0.33.
			// Before the intro delay, the second model's value clamps to 0.
			BurnOrFade(m_MainRenderer, 1 - Mathf.Clamp01(m_BurnTimer / m_BurnDuration));
			BurnOrFade(m_SecondStageRenderer, Mathf.Clamp01((m_BurnTimer - m_StageTwoIntroDelay) / (m_BurnDuration - m_StageTwoIntroDelay)));

			if (m_BurnTimer > m_StageTwoIntroDelay && !m_SecondStageAnimator.gameObject.activeSelf)
			{
				m_SecondStageAnimator.gameObject.SetActive(true);
				m_SecondStageAnimator.SetTrigger(BattleChar.ANIMATOR_TRIGGER_GETBUFF); // Make sure we're in idle
			}
			// This runs only on the frame the timer first passes m_BurnDuration, because the
			// branch condition fails from then on.
			if (m_BurnTimer > m_BurnDuration)
			{
				StatusEffects.TransferEffects(m_MainAnimator.gameObject, m_SecondStageAnimator.gameObject);
				m_MainAnimator.gameObject.SetActive(false);
			}
		}
		else if (!m_Dead && m_BurnTimer <= m_BurnDuration)
		{
			m_BurnTimer += Time.deltaTime;
			BurnOrFade(m_MainRenderer, Mathf.Clamp01(m_BurnTimer / m_BurnDuration));
			// On revive, the second model fades out over m_StageTwoOutroDelay while the main model
			// fades in over m_BurnDuration. For example, with an outro of 1 and a duration of 2, a
			// timer of 0.5 gives 0.5 and 0.25.
			BurnOrFade(m_SecondStageRenderer, 1 - Mathf.Clamp01(m_BurnTimer / m_StageTwoOutroDelay));

			// The activeSelf check makes the effect transfer and the deactivation happen once.
			if (m_BurnTimer > m_StageTwoOutroDelay && m_SecondStageAnimator.gameObject.activeSelf)
			{
				StatusEffects.TransferEffects(m_SecondStageAnimator.gameObject, m_MainAnimator.gameObject);
				m_SecondStageAnimator.gameObject.SetActive(false);
			}
		}

		if (m_Dead && !m_TriggeredDeathFX)
		{
			m_DeathTimer += Time.deltaTime;
			if (m_DeathTimer > m_DeathFXDelay)
			{ TriggerDeathFX(); }
		}

		// UndoDeath sets m_Reviving, and it is cleared as the revive effect fires.
		if (m_Reviving)
		{
			m_ReviveTimer += Time.deltaTime;
			if (m_ReviveTimer > m_ReviveFXDelay)
			{
				m_Reviving = false;
				TriggerReviveFX();
			}
		}
	}
}
