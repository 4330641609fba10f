using UnityEngine;

// Helpers for visual effects.
public static class FXUtil
{
	// Scales the effect (with everything under it) by the factor, from the scale it has now.
	public static void Scale(GameObject gameObject, float scale)
	{
		gameObject.transform.localScale = gameObject.transform.localScale * scale;
	}
}
