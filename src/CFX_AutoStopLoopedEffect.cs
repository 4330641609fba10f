using UnityEngine;

[RequireComponent (typeof(ParticleSystem))]
public class CFX_AutoStopLoopedEffect : MonoBehaviour {
	public float effectDuration = 2.5f;
	/// <summary>
	/// Seconds left before the effect stops. At 0 or below, Update does nothing.
	/// </summary>
	private float d = 0;

	//This is needed if the particle system is disabled and enabled again. But even so, make sure you enabled 'Prewarm'.
	void OnEnable () 
	{
		// Resets on every enable. An effectDuration of 0 or less means it never stops.
		d = effectDuration;
	}

	void Update () 
	{
		if(d > 0)
		{
			d -= Time.deltaTime;
			
			/* At the moment a particle system can't be PAUSED. This is why I used Stop without clearing.
			 This allows to emitt particles pause/disable emission and play it again from the previous position
			 Therefore in order to use the Demo_Translate on a looped effect, you have to remove it from the effect object. 
			 Unity is working on a way to pause the particle systems, might take a while... I dunno.  */
			
			if(d <= 0)
			{
				// Stops the children too. Particles already emitted are left to finish.
				GetComponent<ParticleSystem>().Stop(true);
				
				// Also halts any CFX_Demo_Translate so the stopped effect stays in place.
				CFX_Demo_Translate move = gameObject.GetComponent<CFX_Demo_Translate>();
				if(move != null)
					move.enabled = false;
			}
		}
	}
}
