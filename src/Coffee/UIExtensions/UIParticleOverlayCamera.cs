using UnityEngine;
using UnityEngine.UI;
#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.SceneManagement;
#endif

namespace Coffee.UIExtensions
{
	/// <summary>
	/// UIParticle overlay camera.
	/// </summary>
	[ExecuteInEditMode]
	public partial class UIParticleOverlayCamera : MonoBehaviour
	{
		//################################
		// Public Members.
		//################################
		/// <summary>
		/// The static instance of UIParticleOverlayCamera.
		/// </summary>
		public static UIParticleOverlayCamera instance
		{
			get
			{
				if (object.ReferenceEquals(s_Instance, null))
				{
					s_Instance = FindObjectOfType<UIParticleOverlayCamera>()
						?? new GameObject(typeof(UIParticleOverlayCamera).Name, typeof(UIParticleOverlayCamera)).GetComponent<UIParticleOverlayCamera>();
					s_Instance.gameObject.SetActive(true);
					s_Instance.enabled = true;
				}
				return s_Instance;
			}
		}

		/// <summary>
		/// Gets the camera for ovrelay.
		/// </summary>
		public static Camera GetCameraForOvrelay(Canvas canvas)
		{
			var inst = instance;
			var rectTransform = canvas.rootCanvas.transform as RectTransform;
			var cam = inst.cameraForOvrelay;
			var camTransform = inst.transform;

			cam.enabled = false;
			var pos = rectTransform.localPosition;
			cam.orthographic = true;
			cam.orthographicSize = Mathf.Max(pos.x, pos.y);
			cam.nearClipPlane = 0.3f;
			cam.farClipPlane = 1000;
			pos.z -= 100;
			camTransform.localPosition = pos;

			return cam;
		}



		//################################
		// Private Members.
		//################################
		static UIParticleOverlayCamera s_Instance;

		Camera m_Camera;

		/// <summary>
		/// Gets the camera for overlay.
		/// </summary>
		Camera cameraForOvrelay
		{
			get
			{
				return m_Camera
					? m_Camera
					: (m_Camera = GetComponent<Camera>())
						? m_Camera
						: (m_Camera = gameObject.AddComponent<Camera>());
			}
		}


		/// <summary>
		/// This function is called when the script instance is being loaded.
		/// </summary>
		void Awake()
		{
			if (s_Instance == null)
			{
				s_Instance = GetComponent<UIParticleOverlayCamera>();
			}
			else if (s_Instance != this)
			{
				Debug.LogWarning("Multiple " + typeof(UIParticleOverlayCamera).Name + " in scene.", gameObject);
				enabled = false;
				Destroy(gameObject);
				return;
			}

			cameraForOvrelay.enabled = false;

			if (Application.isPlaying)
			{
				DontDestroyOnLoad(gameObject);
			}
		}

		/// <summary>
		/// This function is called when the MonoBehaviour will be destroyed.
		/// </summary>
		void OnDestroy()
		{
			if (s_Instance == this)
			{
				s_Instance = null;
			}
		}
	}
}
