using UnityEngine;

// The bounce speed and top scale, and the transforms bounced (this one when none are set).
public partial class ScaleBounce
{
	public float speed;
	public float scaleSize;
	public Transform[] m_TargetTransforms;

	private float timer;
}
