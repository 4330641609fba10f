/*
 * Plays the chest-open effect and stops the idle effect so the two do not overlap.
 */
using UnityEngine;

public partial class PVPChestAnimController : MonoBehaviour
{
	public void PlayChestOpenEffect()
	{
		effectChestOpen.Play();
		effectIdle.Stop();
	}
}
