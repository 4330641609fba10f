using UnityEngine;

// The capsule radius at which the effect has scale 1, and the largest scale it may take.
public partial class FXScaleBehaviour
{
	[SerializeField]
	private float m_ReferenceRadius = 1f;
	[SerializeField]
	private float m_MaxScale = 1f;
}
