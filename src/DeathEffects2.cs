/*
 * Plays a character's death and revival visuals: material fades, shader dissolves and a spawned
 * particle effect. StartDeath proceeds only once the animator's dead bool is set. It then stops
 * child particles and starts each fade and dissolve. Update advances the dissolves every frame
 * and, after mDeathFXDelay seconds of being dead, spawns the death effect once and turns shadows
 * off. UndoDeath reverses the fades and dissolves and restores particles and shadows. IsDying and
 * CalculateDeathDuration let callers wait for all of this to finish.
 */
using UnityEngine;

public partial class DeathEffects2 : MonoBehaviour {
    [System.Serializable]
    public partial class Fade
    {
        /// <summary>
        /// Defaults to a fade between opaque and transparent black, with no target object until one
        /// is configured.
        /// </summary>
        public Fade()
        {
            m_Target = new FadeBehaviour.FadeTarget(null, -1, FadeBehaviour.DEFAULT_FADE_SHADER);
            m_Details = new FadeBehaviour.FadeDetails(new Color(0, 0, 0, 1), new Color(0, 0, 0, 0), 0, 1, 1);
        }
    }

    [System.Serializable]
    public partial class Dissolve
    {
        public Dissolve()
        {
            
        }

        public bool IsDissolving()
        {
            return m_IsDissolving;
        }

        public float GetDuration()
        {
            return m_Duration;
        }

        public void StartDissolve(bool reverse)
        {
            m_IsDissolving = true;
            m_Reverse = reverse;
            m_Timer = 0;
        }

        public void Update()
        {
            if (!m_IsDissolving)
            { return; }

            m_Timer += Time.deltaTime;
            // For example, with m_Delay 0.5 and m_Duration 2, a timer of 1.0 gives 0.25, or 0.75
            // when reversed. Before the delay has passed, the negative value clamps to 0.
            float burnAmount = Mathf.Clamp01((m_Timer - m_Delay) / m_Duration);
            if (m_Reverse)
            { burnAmount = 1 - burnAmount; }
            // Reading Renderer.material gives this renderer its own material instance, so the
            // shared material is left unchanged.
            m_Renderer.material.SetFloat("_Burn", burnAmount);

            // The dissolve stops on the frame the clamp first reaches its limit, so the final
            // value of 1, or 0 when reversed, has already been written.
            if (m_Timer - m_Delay > m_Duration)
            { m_IsDissolving = false; }
        }
    }

    /// <summary>
    /// True while any fade target is fading, any dissolve is running, or any particle system under
    /// the spawned death effect is playing. Before that effect exists, only the fades and dissolves
    /// count.
    /// </summary>
    public bool IsDying()
	{
		bool isFading = false;
		foreach (var fade in m_Fades)
		{ if (fade.m_Target.IsFading()) { isFading = true; break; } }

		bool isDissolving = false;
		foreach (var dissolve in m_Dissolves)
		{ if (dissolve.IsDissolving()) { isDissolving = true; break; } }

		bool isDeathPlaying = false;
		if (mDeathFX != null)
		{
			foreach (var particle in mDeathFX.GetComponentsInChildren<ParticleSystem>())
			{
				if (particle.isPlaying)
				{
					isDeathPlaying = true;
					break;
				}
			}
		}

		return isFading || isDeathPlaying || isDissolving;
	}

	/// <summary>
	/// Takes the largest of three things: each fade's delay plus its two durations, each dissolve's
	/// duration, and the death effect's lifetime. For example, a fade of 0.2 + 1 + 1 = 2.2, a
	/// dissolve of 3 and an effect of 2.5 give 3.
	/// </summary>
	public float CalculateDeathDuration()
	{
		float duration = 0;
		foreach(var fade in m_Fades)
		{ duration = Mathf.Max(duration, fade.m_Details.GetDelay() + fade.m_Details.GetDuration1() + fade.m_Details.GetDuration2()); }
		foreach(var dissolve in m_Dissolves)
		{ duration = Mathf.Max(duration, dissolve.GetDuration()); }
		duration = Mathf.Max(duration, GameUtil.CalculateEffectLifetime(mDeathFX));
		return duration;
	}

    public bool IsDead()
    {
        return mDead;
    }

	public void StartDeath()
	{
		Animator animator = GetComponent<Animator>();
		// Nothing changes unless the animator's dead bool is already set, so the caller must set
		// it first.
		if (!animator.GetBool(BattleChar.ANIMATOR_BOOL_DEAD))
		{ return; }

		mDead = true;
		mTriggeredDeathFX = false;
		mDeathTimer = 0;

		// Turn off stuff
		animator.SetBool("chargingUp", false); // Stop charging up attacks animation		
		StatusEffects.ClearEffects(this.gameObject); // Hide all status effects

		foreach (var ps in GetComponentsInChildren<ParticleSystem>())
		{
			ps.Stop();
		}

		for (int i = 0; i < m_Fades.Length; i++)
		{
			// Fades whose target has no material are skipped.
			if (m_Fades[i].m_Target.GetMaterial() == null)
			{ continue; }

			bool toBlack = m_Fades[i].m_Target.GetMaterial().color.grayscale <= m_Fades[i].m_Details.GetEndColor().grayscale + Core.Util.EPSILON; // fade to black if we're going dark, and fade to white if we're going to light
			m_Fades[i].m_Target.StartFade(m_Fades[i].m_Details, true, toBlack);
		}

		foreach (Dissolve dissolve in m_Dissolves)
		{
			dissolve.StartDissolve(false);
		}
	}

	// Called to revive us
	public void UndoDeath()
	{
		mDead = false;

		Animator animator = GetComponent<Animator>();
		// Clears the same animator bool that StartDeath requires, then fires the buff trigger.
		animator.SetBool(BattleChar.ANIMATOR_BOOL_DEAD, false);
		animator.SetTrigger(BattleChar.ANIMATOR_TRIGGER_GETBUFF);

		// Clean up stuff
		if (mDeathFX != null)
		{ Destroy(mDeathFX); }

		foreach (var ps in GetComponentsInChildren<ParticleSystem>())
		{
			ps.Play();
		}

		if (!mDead)
		{
			for (int i = 0; i < m_Fades.Length; i++)
			{
				// Each fade replays a reversed copy of its details, built by its target. Each
				// dissolve runs backwards from fully burned.
				FadeBehaviour.FadeDetails reverseFade = m_Fades[i].m_Target.InstantiateReverseFade(m_Fades[i].m_Details);
				m_Fades[i].m_Target.StartFade(reverseFade, true, false);
			}

			foreach (Dissolve dissolve in m_Dissolves)
			{
				dissolve.StartDissolve(true);
			}
		}

		// Turns back on the shadows that TriggerDeathFX switched off.
		foreach (var renderer in GetComponentsInChildren<Renderer>())
		{
			renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
		}
	}

	private void TriggerDeathFX()
	{
		mTriggeredDeathFX = true;
		if (mDeathFXPrefab == null)
		{ return; }
		if (mDeathFX != null)
		{ Destroy(mDeathFX); }

		mDeathFX = Instantiate(mDeathFXPrefab);
		// The spawned effect destroys itself after its computed lifetime, which is also the value
		// CalculateDeathDuration uses.
		Destroy(mDeathFX, GameUtil.CalculateEffectLifetime(mDeathFX));
		if (mDeathFXParent != null)
		{ mDeathFX.transform.position = mDeathFXParent.position + transform.rotation * mDeathFXOffset; }
		else
		{ mDeathFX.transform.position = this.transform.position + transform.rotation * mDeathFXOffset; }
		mDeathFX.transform.rotation = this.transform.rotation;

		foreach (var renderer in GetComponentsInChildren<Renderer>())
		{
			renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}
	}

	private void Update()
	{
		// Dissolves advance even when not dead, so the reverse dissolves started by UndoDeath keep
		// running.
		foreach (Dissolve dissolve in m_Dissolves)
		{
			dissolve.Update();
		}

		if(!mDead)
		{ return; }

		// StartDeath clears this flag and zeroes the timer. The timer then counts only until the
		// effect has fired once.
		if (!mTriggeredDeathFX)
		{
			mDeathTimer += Time.deltaTime;
			if (mDeathTimer > mDeathFXDelay)
			{ TriggerDeathFX(); }
		}
	}
}
