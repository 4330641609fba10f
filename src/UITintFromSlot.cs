/*
 * Copies a Spine slot's color or alpha to this object's UITintable every frame. Initialize runs
 * again on each skeleton rebuild, because a rebuild replaces the slot it looked up.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;

public partial class UITintFromSlot : MonoBehaviour
{
	public SkeletonAnimation GetSkeletonAnimation() { return m_SkeletonAnimation; }

	private void Initialize(SkeletonRenderer skeletonRenderer)
	{
		if (skeletonRenderer == null)
		{
			return;
		}

		m_TintHandler = GetComponent<UITintable>();

		skeletonRenderer.Initialize(false);

		if (skeletonRenderer.skeleton != null)
		{
			// When the slot name is not found, m_Slot stays null and Update does nothing.
			m_Slot = skeletonRenderer.skeleton.FindSlot(m_SlotName);
			if (m_Slot == null)
			{
				Debug.LogError(Core.DebugUtil.GetScenePath(gameObject) + ".UITintFromSlot.Start: Could not find slot " + m_SlotName + ".", gameObject);
				return;
			}
		}
	}

	void OnEnable()
	{
		m_SkeletonAnimation.OnRebuild += Initialize;
		Initialize(m_SkeletonAnimation);
	}

	void OnDisable()
	{
		m_SkeletonAnimation.OnRebuild -= Initialize;
	}

	void Update()
	{
		if (m_Slot == null)
		{
			return;
		}

		if (m_Slot.Attachment == null)
		{
			// A slot with no attachment is shown fully transparent.
			m_TintHandler.SetAlpha(0);
		}
		else
		{
			if (m_AlphaOnly)
			{
				// Alpha-only mode leaves the tint untouched and drives only the CanvasGroup alpha.
				m_TintHandler.SetAlpha(m_Slot.A);
			}
			else
			{
				m_TintHandler.SetTint(new Color(m_Slot.R, m_Slot.G, m_Slot.B, m_Slot.A));
			}
		}
	}
}
