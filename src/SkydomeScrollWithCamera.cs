/*
 * Scrolls a skydome texture layer so that it follows where the main camera looks. Start caches the
 * child mesh renderer and the dome's flattened forward and right axes. Each Update intersects the
 * camera's flattened view ray with a circle around the dome and turns the hit point into a 0–360
 * degree angle.
 */
using Core;
using UnityEngine;

public partial class SkydomeScrollWithCamera: MonoBehaviour
{
	private void Start()
	{
		mRenderer = transform.GetComponentInChildren<MeshRenderer>();
		mForward = Util.Vector3To2(transform.forward).normalized;
		mRight = Util.Vector3To2(transform.right).normalized;
	}
	
	private void Update()
	{
		if (mRenderer == null || Camera.main == null)
		{
			return;
		}
		
		Vector2 skydomeCenter = Util.Vector3To2(transform.position);
		Circle2D skydomeCircle_Layer3 = new Circle2D(skydomeCenter, mRenderer.bounds.extents.x * mRadiusMultiplier);
		Ray2D ray = new Ray2D(Util.Vector3To2(Camera.main.transform.position), Util.Vector3To2(Camera.main.transform.forward));
		Vector2[] intersections = skydomeCircle_Layer3.Intersection(ray);
		if (intersections.Length < 1)
		{
			return;
		}
		
		Vector2 direction_Layer3 = (intersections[0] - skydomeCircle_Layer3.center).normalized;
		float angle = Vector2.Angle(mForward, -direction_Layer3);
		if (Vector2.Dot(mRight, direction_Layer3) < 0.0f)
		{
			angle = 360.0f - angle;
		}
		
		float start_Layer3 = 0.0f;
		Vector2 range_Layer3 = new Vector2(start_Layer3, -mRenderer.material.GetTextureScale("_Layer3").x);
		Vector2 currentOffset_Layer3 = mRenderer.material.GetTextureOffset("_Layer3");
		// One full turn spans one texture width. With a _Layer3 scale of 2, an angle of 90 gives a
		// quarter of 0 to -2, which is -0.5 before mHorizontalOffset.
		currentOffset_Layer3.x = Mathf.Lerp(range_Layer3.x, range_Layer3.y, angle / 360.0f );
		currentOffset_Layer3.x = currentOffset_Layer3.x + mHorizontalOffset;
		mRenderer.material.SetTextureOffset("_Layer3", currentOffset_Layer3);		
	}
}
