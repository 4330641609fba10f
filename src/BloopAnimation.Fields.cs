using UnityEngine;

// The transform that bloops (this one when none is set), its resting scale, the bloop's scale and
// whether it is growing or shrinking back.
public partial class BloopAnimation
{
	public Transform m_TransformToBloop;

	private Vector3 m_LocalScale;
	private float m_BloopScale;
	private bool m_BloopIn;
	private bool m_BloopOut;
	private float m_Timer;
}
