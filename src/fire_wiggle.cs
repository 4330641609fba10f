/*
 * Makes a fire particle system pulse by easing its settings between a resting state and a boosted
 * burst.
 */
using UnityEngine;

public partial class fire_wiggle : MonoBehaviour
{
	/// <summary>
	/// Keeps the starting particle values as the targets that Update eases toward. Start runs
	/// before the first Update.
	/// </summary>
	private void Start()
	{
		this.initial_start_speed = base.GetComponent<ParticleSystem>().startSpeed;
		this.initial_emission_rate = base.GetComponent<ParticleSystem>().emissionRate;
		this.initial_lifetime = base.GetComponent<ParticleSystem>().startLifetime;
		this.initial_size = base.GetComponent<ParticleSystem>().startSize;
	}

	private void Update()
	{
		this.t += Time.deltaTime;
		this.wiggle_t += Time.deltaTime;
		// The wait grows as the sine falls, so it ranges from 3 to 5 seconds.
		if (this.t > 2f + (2f - Mathf.Sin(this.wiggle_t)))
		{
			// Each frame closes 1/30 of the gap toward 40% emission and 90% lifetime. Starting
			// from a rate of 100, the gap of 60 shrinks by 29/30 per frame, so it needs about 100
			// frames to drop below 42.
			base.GetComponent<ParticleSystem>().emissionRate += (this.initial_emission_rate * 0.4f - base.GetComponent<ParticleSystem>().emissionRate) / 30f;
			base.GetComponent<ParticleSystem>().startLifetime += (this.initial_lifetime * 0.9f - base.GetComponent<ParticleSystem>().startLifetime) / 30f;
			if (base.GetComponent<ParticleSystem>().emissionRate < this.initial_emission_rate * 0.42f)
			{
				// A burst resets rate, lifetime and size to 110% and speed to 70%, then restarts
				// the timer.
				base.GetComponent<ParticleSystem>().emissionRate = this.initial_emission_rate * 1.1f;
				base.GetComponent<ParticleSystem>().startLifetime = this.initial_lifetime * 1.1f;
				base.GetComponent<ParticleSystem>().startSpeed = this.initial_start_speed * 0.7f;
				base.GetComponent<ParticleSystem>().startSize = this.initial_size * 1.1f;
				this.t = 0f;
			}
		}
		else
		{
			// Between bursts, all four settings drift back toward their starting values.
			base.GetComponent<ParticleSystem>().emissionRate += (this.initial_emission_rate - base.GetComponent<ParticleSystem>().emissionRate) / 30f;
			base.GetComponent<ParticleSystem>().startLifetime += (this.initial_lifetime - base.GetComponent<ParticleSystem>().startLifetime) / 30f;
			base.GetComponent<ParticleSystem>().startSpeed += (this.initial_start_speed - base.GetComponent<ParticleSystem>().startSpeed) / 30f;
			base.GetComponent<ParticleSystem>().startSize += (this.initial_size - base.GetComponent<ParticleSystem>().startSize) / 30f;
		}
	}
}
