/*
 * Spawns tutorial indicator prefabs from Resources next to a target UI element: an arrow above it
 * with optional localized text, or a glow sized to surround it. Both factories insert the instance
 * into the target's parent at the target's sibling index, so it sits just before the target in
 * draw order, and both start from the target's world position. They then shift it from the
 * target's pivot to its centre. The glow factory also picks the glow child that best matches the
 * target's aspect ratio, then scales it to cover the target plus a configured thickness.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public partial class UITutorialIndicator : MonoBehaviour
{
	/// <summary>
	/// Property key whose float value adds extra upward shift to the arrow.
	/// </summary>
	private const string ARROW_INDICATOR_VERTICAL_OFFSET_PROPERTY_ID = "tutorial arrow indicator vertical offset";

	/// <summary>
	/// Property key whose float value is added to both glow dimensions.
	/// </summary>
	private const string GLOW_INDICATOR_THICKNESS_PROPERTY_ID = "tutorial glow thickness";

	/// <summary>
	/// Resources-relative prefab path for the arrow indicator.
	/// </summary>
	private const string ARROW_INDICATOR_RESOURCES_PATH = "UI/Tutorial/TutorialArrowIndicator";

	/// <summary>
	/// Resources-relative prefab path for the glow indicator.
	/// </summary>
	private const string GLOW_INDICATOR_RESOURCES_PATH = "UI/Tutorial/TutorialGlowIndicator";

	/// <summary>
	/// Returns the spawned GameObject, or null if the target is missing, is not a RectTransform, or
	/// the prefab cannot be loaded or lacks a RectTransform.
	/// </summary>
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
		UITutorialIndicator indicatorPrefab = Resources.Load<UITutorialIndicator>("UI/Tutorial/TutorialArrowIndicator");
		if (indicatorPrefab == null)
		{
			Debug.LogError(Str.Build("UITutorialIndicator.CreateIndicator: No asset at path \"Resources/", "UI/Tutorial/TutorialArrowIndicator", "\"."));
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
		// worldPositionStays false keeps the prefab's local layout under the new parent; the
		// position is set explicitly below.
		indicatorRect.SetParent(target.parent, worldPositionStays: false);
		indicatorRect.SetSiblingIndex(target.GetSiblingIndex());
		indicatorRect.position = target.position;
		// Moves from the target's pivot to its centre, then up by half the height to its top edge.
		// Example: pivot (0,0), size 200x100 gives (100,50) plus 50 up, then the configured offset
		// and the caller's offset.
		indicatorRect.anchoredPosition += Core.Util.Vector2Mul(Vector2.one * 0.5f - targetRect.pivot, targetRect.rect.size) + Vector2.up * targetRect.rect.height * 0.5f + Vector2.up * GSProperties.ByIdAsFloat("tutorial arrow indicator vertical offset") + offset;
		// Overrides whatever local depth the world-position copy produced with a fixed -500.
		indicatorRect.anchoredPosition3D = new Vector3(indicatorRect.anchoredPosition3D.x, indicatorRect.anchoredPosition3D.y, -500f);
		// Runs after all positioning so it works from the final placement.
		UIDontGoOffScreen.RepositionAllChildren(indicator.transform);
		if (indicator.m_TextPanel != null)
		{
			// The text panel is shown only when there is text, and the text goes through
			// localization first.
			indicator.m_TextPanel.SetActive(!Str.IsEmpty(text));
			if (indicator.m_Text != null && !Str.IsEmpty(text))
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
		UITutorialIndicator indicatorPrefab = Resources.Load<UITutorialIndicator>("UI/Tutorial/TutorialGlowIndicator");
		if (indicatorPrefab == null)
		{
			Debug.LogError(Str.Build("UITutorialIndicator.CreateIndicator: No asset at path \"Resources/", "UI/Tutorial/TutorialGlowIndicator", "\"."));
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
		indicatorRect.SetParent(target.parent, worldPositionStays: false);
		indicatorRect.SetSiblingIndex(target.GetSiblingIndex());
		indicatorRect.position = target.position;
		// Same pivot-to-centre shift as the arrow, with no upward shift, so the glow is centred on
		// the target.
		Vector2 anchoredPosition = indicatorRect.anchoredPosition;
		Vector2 centreOffset = Core.Util.Vector2Mul(Vector2.one * 0.5f - targetRect.pivot, targetRect.rect.size) + offset;
		indicatorRect.anchoredPosition = anchoredPosition + centreOffset;
		float width = targetRect.rect.width;
		// Must run before scaling, because it resizes this rect to the chosen glow's native size,
		// which the scale below divides by.
		indicator.SelectBestGlowForAspect(width / targetRect.rect.height);
		float thickness = GSProperties.ByIdAsFloat("tutorial glow thickness");
		float x;
		x = targetRect.rect.width + thickness + thicknessAdjustment.x;
		float y;
		y = targetRect.rect.height + thickness + thicknessAdjustment.y;
		// Scale is desired size over native size. Example: target 200x100, thickness 20, no
		// adjustment gives 220x120; a 110x60 glow gets scale (2,2,1).
		indicatorRect.localScale = new Vector3(x / indicatorRect.rect.width, y / indicatorRect.rect.height, 1f);
		return indicator.gameObject;
	}

	/// <summary>
	/// Activates only the glow whose width/height is closest to targetAspect, with ties going to
	/// the earlier entry, and sizes this rect to match it. Example: target aspect 2 with glows of
	/// 1.0, 1.8 and 3.0 picks 1.8. An empty array leaves everything unchanged.
	/// </summary>
	private void SelectBestGlowForAspect(float targetAspect)
	{
		if (m_Glows.Length <= 0)
		{
			return;
		}
		RectTransform rectTransform = base.transform as RectTransform;
		int bestIndex = 0;
		float bestAspect = m_Glows[bestIndex].rect.width / m_Glows[bestIndex].rect.height;
		for (int i = 1; i < m_Glows.Length; i++)
		{
			float aspect = m_Glows[i].rect.width / m_Glows[i].rect.height;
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
