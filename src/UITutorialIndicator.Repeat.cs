/*
 * Creates tutorial overlays for a UI target: an arrow that sits above the target and can carry
 * text, and a glow that surrounds it. Both load a prefab from Resources, instantiate it under the
 * target's parent, and place it from the target's rect. Every failed check logs an error and
 * returns null. The glow first picks the child sprite whose aspect ratio best fits the target,
 * then scales so it covers the target plus a border.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class UITutorialIndicator : MonoBehaviour
{
	private static readonly string ARROW_INDICATOR_VERTICAL_OFFSET_PROPERTY_ID = "tutorial arrow indicator vertical offset";

	private static readonly string GLOW_INDICATOR_THICKNESS_PROPERTY_ID = "tutorial glow thickness";

	private static readonly string ARROW_INDICATOR_RESOURCES_PATH = "UI/Tutorial/TutorialArrowIndicator";

	private static readonly string GLOW_INDICATOR_RESOURCES_PATH = "UI/Tutorial/TutorialGlowIndicator";

	public static GameObject CreateArrowIndicator(Transform target, Vector2 offset, string text = null)
	{
		if (target == null)
		{
			return null;
		}
		RectTransform targetRect = target as RectTransform;
		if (targetRect == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: Indicator parent does not have a rect transform.");
			return null;
		}
		UITutorialIndicator indicatorPrefab = Resources.Load<UITutorialIndicator>(ARROW_INDICATOR_RESOURCES_PATH);
		if (indicatorPrefab == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: No asset at path \"Resources/" + ARROW_INDICATOR_RESOURCES_PATH + "\".");
			return null;
		}
		UITutorialIndicator indicator = Object.Instantiate(indicatorPrefab);
		RectTransform indicatorRect = indicator.transform as RectTransform;
		if (indicatorRect == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: Indicator does not have a rect transform.");
			Object.Destroy(indicator);
			return null;
		}
		indicatorRect.SetParent(target.parent, false);
		// Taking the target's sibling index pushes the target one place later, so the indicator is
		// drawn beneath it.
		indicatorRect.SetSiblingIndex(target.GetSiblingIndex());
		indicatorRect.position = target.position;
		// (0.5 - pivot) * size moves from the target's pivot to its center. For example, pivot
		// (0,0) and size (200,100) shift by (100,50). Adding half the height, 50, lifts the arrow
		// to the top edge, and then the configured vertical offset and the caller's offset are
		// added.
		indicatorRect.anchoredPosition += Core.Util.Vector2Mul(Vector2.one * 0.5f - targetRect.pivot, targetRect.rect.size) + Vector2.up * targetRect.rect.height * 0.5f + Vector2.up * GSProperties.ByIdAsFloat(ARROW_INDICATOR_VERTICAL_OFFSET_PROPERTY_ID) + offset;
		// Only the local z is replaced; x and y keep the position just computed.
		indicatorRect.anchoredPosition3D = new Vector3(indicatorRect.anchoredPosition3D.x, indicatorRect.anchoredPosition3D.y, -2500f);
		UIDontGoOffScreen.RepositionAllChildren(indicator.transform);
		if (indicator.m_TextPanel != null)
		{
			// The text panel is shown only when text is given, and that text is localized into it.
			indicator.m_TextPanel.SetActive(!Core.Str.IsEmpty(text));
			if (indicator.m_Text != null && !Core.Str.IsEmpty(text))
			{
				LocUtil.LocalizeAndAssignText(indicator.m_Text, text);
			}
		}
		return indicator.gameObject;
	}

	public static GameObject CreateGlowIndicator(Transform target, Vector2 offset, Vector2 thicknessAdjustment)
	{
		if (target == null)
		{
			return null;
		}
		RectTransform targetRect = target as RectTransform;
		if (targetRect == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: Indicator parent does not have a rect transform.");
			return null;
		}
		UITutorialIndicator indicatorPrefab = Resources.Load<UITutorialIndicator>(GLOW_INDICATOR_RESOURCES_PATH);
		if (indicatorPrefab == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: No asset at path \"Resources/" + GLOW_INDICATOR_RESOURCES_PATH + "\".");
			return null;
		}
		UITutorialIndicator indicator = Object.Instantiate(indicatorPrefab);
		RectTransform indicatorRect = indicator.transform as RectTransform;
		if (indicatorRect == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: Indicator does not have a rect transform.");
			Object.Destroy(indicator);
			return null;
		}
		indicatorRect.SetParent(target.parent, false);
		indicatorRect.SetSiblingIndex(target.GetSiblingIndex());
		indicatorRect.position = target.position;
		indicatorRect.anchoredPosition += Core.Util.Vector2Mul(Vector2.one * 0.5f - targetRect.pivot, targetRect.rect.size) + offset;
		// This must run before the scale below, because it resizes the indicator's rect to the
		// chosen glow sprite, and that rect is the divisor.
		indicator.SelectBestGlowForAspect(targetRect.rect.width / targetRect.rect.height);
		float thickness = GSProperties.ByIdAsFloat(GLOW_INDICATOR_THICKNESS_PROPERTY_ID);
		float x = targetRect.rect.width + thickness + thicknessAdjustment.x;
		float y = targetRect.rect.height + thickness + thicknessAdjustment.y;
		// The scale stretches the chosen glow to the target size plus the border thickness. For
		// example, a 200-wide target with thickness 20 and no adjustment needs 220; a 110-wide
		// glow then gets an x scale of 2.
		indicatorRect.localScale = new Vector3(x / indicatorRect.rect.width, y / indicatorRect.rect.height, 1f);
		return indicator.gameObject;
	}

	/// <summary>
	/// Keeps active only the glow child whose width-to-height ratio is closest to the target's, and
	/// resizes this rect to that child. On a tie the earlier child wins: for a target of 2.0 with
	/// glows of 1.0 and 3.0, the first is kept. With no glows, nothing changes.
	/// </summary>
	private void SelectBestGlowForAspect(float targetAspect)
	{
		if (m_Glows.Length <= 0)
		{
			return;
		}
		RectTransform rectTransform = base.transform as RectTransform;
		int bestIndex = 0;
		float bestAspect;
		bestAspect = m_Glows[bestIndex].rect.width / m_Glows[bestIndex].rect.height;
		for (int i = 1; i < m_Glows.Length; i++)
		{
			float aspect;
			aspect = m_Glows[i].rect.width / m_Glows[i].rect.height;
			if (Mathf.Abs(aspect - targetAspect) < Mathf.Abs(bestAspect - targetAspect))
			{
				bestIndex = i;
				bestAspect = aspect;
			}
		}
		for (int j = 0; j < m_Glows.Length; j++)
		{
			m_Glows[j].gameObject.SetActive(bestIndex == j);
		}
		if (bestIndex >= 0)
		{
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_Glows[bestIndex].rect.width);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_Glows[bestIndex].rect.height);
		}
	}
}
