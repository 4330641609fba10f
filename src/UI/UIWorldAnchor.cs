using Core;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	[RequireComponent( typeof( RectTransform ) )]
	public partial class UIWorldAnchor : MonoBehaviour
	{
		// PUBLIC METHODS

		/// <summary>
		/// Initializes the world space position for the anchor.
		/// </summary>
		public void Anchor( Vector3 worldPos )
		{
			// m_Parent is left as it was, so with a parent set the point becomes the parent's
			// position plus worldPos.
			m_LocalPosition	= Vector3.zero;
			m_WorldOffset	= worldPos;
			// Calling LateUpdate places the element at once rather than a frame later.
			LateUpdate();
		}


		/// <summary>
		/// Initializes the local position for the anchor.
		/// </summary>
		public void Anchor( Transform parent, Vector3 offset )
		{
			m_Parent		= parent;
			m_LocalPosition	= offset;
			LateUpdate();
		}


		
		// MONOBEHAVIOUR METHODS

		private void LateUpdate()
		{
			// Find the main camera.
			Camera mainCamera	= Camera.main;
			// Without a main camera the element keeps its last position.
			if( mainCamera == null )
			{
				return;
			}

			// Find the Canvas component first.
			if( m_Canvas == null )
			{
				m_Canvas	= Core.Util.GetComponentInHighestParent<Canvas>( transform );
			}

			if( m_RectTransform == null )
			{
				m_RectTransform	= GetComponent<RectTransform>();
			}

			// Initialize the world position to the local position.
			Vector3 worldPosition	= m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint( m_LocalPosition );
			// Convert the world space position into a screen space position.
			Vector2 screenPos		= mainCamera.WorldToScreenPoint(worldPosition + m_WorldOffset);
			// Convert the screen space position into a canvas scaled position.
			Vector2 canvasPosition	= screenPos/m_Canvas.scaleFactor;
			// Apply anchors and position.
			m_RectTransform.anchorMin			= Vector2.zero;
			// Zero anchors measure from the canvas's bottom-left corner, where screen coordinates
			// also start. Screen point (800, 600) at scale factor 2 gives (400, 300).
			m_RectTransform.anchorMax			= Vector2.zero;
			m_RectTransform.anchoredPosition	= canvasPosition + m_ScreenOffset;
		}
	}
}
