using UnityEngine;

// The dome's renderer and its flat forward and right, found at Start; how far out the camera's
// view ray meets the dome (a multiple of the renderer's extent) and a fixed shift of the scroll.
public partial class SkydomeScrollWithCamera
{
	public float mRadiusMultiplier;
	public float mHorizontalOffset;

	private MeshRenderer mRenderer;
	private Vector2 mForward;
	private Vector2 mRight;
}
