using UnityEngine;

/// <summary>
/// While enabled, the UI under this rect is drawn at m_Alpha (an unselected tab is dimmed this
/// way); disabling it draws it opaque again.
/// </summary>
public class RectCanvasTransparency : MonoBehaviour
{
	[SerializeField]
	[Range(0f, 1f)]
	private float m_Alpha = 0.5f;

	private void OnEnable()
	{
		Core.Util.SetAlphaRecursively(transform, m_Alpha);
	}

	private void OnDisable()
	{
		Core.Util.SetAlphaRecursively(transform, 1f);
	}
}
