/*
 * Lets the user spin the model under a locator by dragging horizontally. The pointer handlers
 * switch rotation on and off. Update finds the model's rotation root once a child exists, and
 * eases it back to its first rotation after release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using Core;

namespace UI
{
	public partial class RotateUnit : MonoBehaviour, IPointerDownHandler, IPointerUpHandler 
	{
		public void SetLocator(Transform locator)
		{
			m_Locator = locator;
		}

		void Update()
		{
			if(m_Locator == null)
			{
				return;
			}

			if(m_RotationRoot == null)
			{
				if(m_Locator.childCount > 0)
				{
					// The root is the locator's first child, or that child's first child if it has
					// one.
					m_RotationRoot = m_Locator.GetChild(0);

					if(m_RotationRoot.childCount > 0)
					{
						m_RotationRoot = m_RotationRoot.GetChild(0);
					}

					m_InitialRotation = m_RotationRoot.rotation;
				}
				else
				{
					return;
				}
			}

			if(!m_Rotating)
			{
				// Moving 10% of the way each frame gives a frame-rate-dependent ease back.
				m_RotationRoot.rotation = Quaternion.Lerp(m_RotationRoot.rotation, m_InitialRotation, 0.1f);
				return;
			}

			Vector3 screenPos = Input.mousePosition;
			Quaternion rotation = m_RotationRoot.rotation;
			
			float horizontalDifference = screenPos.x - m_LastScreenPos.x;
			// Dividing the pixel difference by the screen's dots per millimetre makes drag speed
			// independent of device; example: 12 pixels at 6 DPMM is 2 mm, a turn of 12 degrees
			// about world up.
			float movementDifference = horizontalDifference / Util.GetDPMM();
			
			float speedUp = 6.0f;
			
			rotation = Quaternion.AngleAxis(-movementDifference * speedUp, Vector3.up) * rotation;
			m_RotationRoot.rotation = rotation;
			
			m_LastScreenPos = screenPos;
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			m_Rotating = true;
			m_LastScreenPos = Input.mousePosition;
		}
		
		public void OnPointerUp(PointerEventData eventData)
		{
			m_Rotating = false;
		}
	}
}
