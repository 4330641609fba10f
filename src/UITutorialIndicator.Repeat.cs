using UnityEngine;
using UnityEngine.UI;

public partial class UITutorialIndicator : MonoBehaviour
{
	private static readonly string ARROW_INDICATOR_VERTICAL_OFFSET_PROPERTY_ID = "tutorial arrow indicator vertical offset";

	private static readonly string GLOW_INDICATOR_THICKNESS_PROPERTY_ID = "tutorial glow thickness";

	private static readonly string ARROW_INDICATOR_RESOURCES_PATH = "UI/Tutorial/TutorialArrowIndicator";

	private static readonly string GLOW_INDICATOR_RESOURCES_PATH = "UI/Tutorial/TutorialGlowIndicator";

	/// <summary>
	/// Creates the arrow as a sibling of the target at the target's top centre. Returns null if the
	/// target is null, is not a RectTransform, or the prefab is missing.
	/// </summary>
	public static GameObject CreateArrowIndicator(Transform target, Vector2 offset, string text = null)
	{
		if (target == null)
		{
			return null;
		}
		RectTransform rectTransform = target as RectTransform;
		if (rectTransform == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: Indicator parent does not have a rect transform.");
			return null;
		}
		UITutorialIndicator original = Resources.Load<UITutorialIndicator>(ARROW_INDICATOR_RESOURCES_PATH);
		if (original == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: No asset at path \"Resources/" + ARROW_INDICATOR_RESOURCES_PATH + "\".");
			return null;
		}
		UITutorialIndicator uITutorialIndicator = Object.Instantiate(original);
		RectTransform rectTransform2 = uITutorialIndicator.transform as RectTransform;
		if (rectTransform2 == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: Indicator does not have a rect transform.");
			Object.Destroy(uITutorialIndicator);
			return null;
		}
		rectTransform2.SetParent(target.parent, false);
		// The arrow takes the target's sibling index, which pushes the target one slot later so
		// the target renders after the arrow.
		rectTransform2.SetSiblingIndex(target.GetSiblingIndex());
		rectTransform2.position = target.position;
		// The first term moves from the target's pivot to its centre, and the second moves up half
		// its height to the top edge. For example, pivot (0,0) and size 200x100 give (100,50) plus
		// (0,50), which is (100,100) from the pivot before the property and caller offsets are
		// added.
		rectTransform2.anchoredPosition += Core.Util.Vector2Mul(Vector2.one * 0.5f - rectTransform.pivot, rectTransform.rect.size) + Vector2.up * rectTransform.rect.height * 0.5f + Vector2.up * GSProperties.ByIdAsFloat(ARROW_INDICATOR_VERTICAL_OFFSET_PROPERTY_ID) + offset;
		// Only local z is changed; the x/y placement computed above is kept.
		rectTransform2.anchoredPosition3D = new Vector3(rectTransform2.anchoredPosition3D.x, rectTransform2.anchoredPosition3D.y, -2500f);
		// This must run after final placement so children are clamped against the arrow's actual
		// position.
		UIDontGoOffScreen.RepositionAllChildren(uITutorialIndicator.transform);
		if (uITutorialIndicator.m_TextPanel != null)
		{
			// A null or empty text hides the whole text panel.
			uITutorialIndicator.m_TextPanel.SetActive(!Core.Str.IsEmpty(text));
			if (uITutorialIndicator.m_Text != null && !Core.Str.IsEmpty(text))
			{
				LocUtil.LocalizeAndAssignText(uITutorialIndicator.m_Text, text);
			}
		}
		return uITutorialIndicator.gameObject;
	}

	/// <summary>
	/// Creates a glow as a sibling of the target, centred on it and scaled to cover it plus a
	/// configurable border.
	/// </summary>
	public static GameObject CreateGlowIndicator(Transform target, Vector2 offset, Vector2 thicknessAdjustment)
	{
		if (target == null)
		{
			return null;
		}
		RectTransform rectTransform = target as RectTransform;
		if (rectTransform == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: Indicator parent does not have a rect transform.");
			return null;
		}
		UITutorialIndicator original = Resources.Load<UITutorialIndicator>(GLOW_INDICATOR_RESOURCES_PATH);
		if (original == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: No asset at path \"Resources/" + GLOW_INDICATOR_RESOURCES_PATH + "\".");
			return null;
		}
		UITutorialIndicator uITutorialIndicator = Object.Instantiate(original);
		RectTransform rectTransform2 = uITutorialIndicator.transform as RectTransform;
		if (rectTransform2 == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: Indicator does not have a rect transform.");
			Object.Destroy(uITutorialIndicator);
			return null;
		}
		rectTransform2.SetParent(target.parent, false);
		rectTransform2.SetSiblingIndex(target.GetSiblingIndex());
		rectTransform2.position = target.position;
		rectTransform2.anchoredPosition += Core.Util.Vector2Mul(Vector2.one * 0.5f - rectTransform.pivot, rectTransform.rect.size) + offset;
		// Picking the glow resizes this rect, so it must happen before the scale below divides by
		// that rect's size.
		uITutorialIndicator.SelectBestGlowForAspect(rectTransform.rect.width / rectTransform.rect.height);
		float number = GSProperties.ByIdAsFloat(GLOW_INDICATOR_THICKNESS_PROPERTY_ID);
		float x = rectTransform.rect.width + number + thicknessAdjustment.x;
		float y = rectTransform.rect.height + number + thicknessAdjustment.y;
		// For example, a 200x100 target with thickness 20 and no adjustment needs 220x120. A
		// 110x60 glow then gets scale (2,2,1).
		rectTransform2.localScale = new Vector3(x / rectTransform2.rect.width, y / rectTransform2.rect.height, 1f);
		return uITutorialIndicator.gameObject;
	}

	/// <summary>
	/// Activates only the glow whose width/height ratio is closest to the target's ratio, and sizes
	/// this rect to match it. On a tie the earlier glow wins because the comparison is strict. An
	/// empty array leaves everything unchanged.
	/// </summary>
	private void SelectBestGlowForAspect(float targetAspect)
	{
		if (m_Glows.Length <= 0)
		{
			return;
		}
		RectTransform rectTransform = base.transform as RectTransform;
		int num = 0;
		float num2;
		Rect rect = m_Glows[num].rect;
		num2 = rect.width / m_Glows[num].rect.height;
		for (int i = 1; i < m_Glows.Length; i++)
		{
			float num3;
			Rect rect2 = m_Glows[i].rect;
			num3 = rect2.width / m_Glows[i].rect.height;
			if (Mathf.Abs(num3 - targetAspect) < Mathf.Abs(num2 - targetAspect))
			{
				num = i;
				num2 = num3;
			}
		}
		for (int j = 0; j < m_Glows.Length; j++)
		{
			m_Glows[j].gameObject.SetActive(num == j);
		}
		if (num >= 0)
		{
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_Glows[num].rect.width);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_Glows[num].rect.height);
		}
	}
}
