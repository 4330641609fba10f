/*
 * Scales a world-space canvas to fill a camera's viewport. This happens on enable, and again
 * whenever a CameraMovementController that has the camera as a child initializes or changes field
 * of view.
 */
using UnityEngine;

[ExecuteInEditMode]
public partial class UIScaleWorldCanvasToViewport : MonoBehaviour
{
	private void CameraMovementControllerUpdated(CameraMovementController cameraMovementController) 
	{
		// Events from other controllers are ignored.
		if (m_Camera != null && cameraMovementController.transform.IsTransformMyChild(m_Camera.transform))
			ScaleToViewport();
	}

	private void ScaleToViewport()
	{
		if (m_Canvas == null || m_Camera == null)
			return;

		Core.Util.ScaleWorldCanvasToViewport(m_Canvas, m_Camera, m_ResizeToMatchAspect, m_ResizeHeight);
	}

	void OnEnable()
	{
		ScaleToViewport();
		CameraMovementController.onInitialized += CameraMovementControllerUpdated;
		CameraMovementController.onFOVChange += CameraMovementControllerUpdated;
	}

	void OnDisable()
	{
		// Handlers are removed so a disabled component stops rescaling.
		CameraMovementController.onInitialized -= CameraMovementControllerUpdated;
		CameraMovementController.onFOVChange -= CameraMovementControllerUpdated;
	}
}
