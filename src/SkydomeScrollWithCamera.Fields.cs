using UnityEngine;

// The fields of SkydomeScrollWithCamera: the dome's renderer, its flat forward and right axes, the
// scale of the circle the camera's view ray meets, and an offset added to the scroll.
public partial class SkydomeScrollWithCamera
{
	[SerializeField]
	private float mRadiusMultiplier = 1f;

	[SerializeField]
	private float mHorizontalOffset;

	private MeshRenderer mRenderer;
	private Vector2 mForward;
	private Vector2 mRight;
}
