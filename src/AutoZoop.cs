/*
 * Starts the zoop animation on the target each time this component is enabled.
 */
using UnityEngine;

public partial class AutoZoop : MonoBehaviour {
	
	void OnEnable () {
		if(zoopTarget != null && zoopTarget.GetComponent<ZoopAnimation>() != null)
		{
			ZoopAnimation.StartZoop(zoopTarget);
		}

	}
}
