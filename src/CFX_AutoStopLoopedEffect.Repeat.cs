using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public partial class CFX_AutoStopLoopedEffect : MonoBehaviour
{
	/// <summary>
	/// Restarts the countdown on every enable. A value of zero or less means no countdown.
	/// </summary>
	private void OnEnable()
	{
		d = effectDuration;
	}
	
	private void Update()
	{
		if (d > 0f)
		{
			d -= Time.deltaTime;
			// Runs only once, because d has already dropped to zero or below. Stop(true) also
			// stops child systems.
			if (d <= 0f)
			{
				GetComponent<ParticleSystem>().Stop(true);
				var move = gameObject.GetComponent<CFX_Demo_Translate>();
                if (move != null)
                {
                    move.enabled = false;
                }
			}
		}
	}
}
