using Core;
using UnityEngine;
using UnityEngine.UI;

public partial class UITutorialIndicator : MonoBehaviour
{
	private const string ARROW_INDICATOR_VERTICAL_OFFSET_PROPERTY_ID = "tutorial arrow indicator vertical offset";

	private const string GLOW_INDICATOR_THICKNESS_PROPERTY_ID = "tutorial glow thickness";

	private const string ARROW_INDICATOR_RESOURCES_PATH = "UI/Tutorial/TutorialArrowIndicator";

	private const string GLOW_INDICATOR_RESOURCES_PATH = "UI/Tutorial/TutorialGlowIndicator";

	/// <summary>
	/// Places an arrow above the target's top centre, as a sibling of the target. Returns null for
	/// a null or non-RectTransform target or a missing prefab.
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
		UITutorialIndicator uITutorialIndicator = Resources.Load<UITutorialIndicator>("UI/Tutorial/TutorialArrowIndicator");
		if (uITutorialIndicator == null)
		{
			Debug.LogError(Str.Build("UITutorialIndicator.CreateIndicator: No asset at path \"Resources/", "UI/Tutorial/TutorialArrowIndicator", "\"."));
			return null;
		}
		UITutorialIndicator uITutorialIndicator2 = Object.Instantiate(uITutorialIndicator);
		RectTransform rectTransform2 = uITutorialIndicator2.transform as RectTransform;
		if (rectTransform2 == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: Indicator does not have a rect transform.");
			Object.Destroy(uITutorialIndicator2);
			return null;
		}
		rectTransform2.SetParent(target.parent, worldPositionStays: false);
		// Takes the target's slot, pushing the target one later, so the target draws over the
		// indicator.
		rectTransform2.SetSiblingIndex(target.GetSiblingIndex());
		rectTransform2.position = target.position;
		// Worked example: pivot (0,0), target 200x100 gives (0.5,0.5)*(200,100) = (100,50) to the
		// centre, then +50 up to the top edge, then the tuned offset and the caller's offset.
		rectTransform2.anchoredPosition += Core.Util.Vector2Mul(Vector2.one * 0.5f - rectTransform.pivot, rectTransform.rect.size) + Vector2.up * rectTransform.rect.height * 0.5f + Vector2.up * GSProperties.ByIdAsFloat("tutorial arrow indicator vertical offset") + offset;
		rectTransform2.anchoredPosition3D = new Vector3(rectTransform2.anchoredPosition3D.x, rectTransform2.anchoredPosition3D.y, -500f);
		// Must come after the final placement so it works on the position the indicator ended up
		// at.
		UIDontGoOffScreen.RepositionAllChildren(uITutorialIndicator2.transform);
		if (uITutorialIndicator2.m_TextPanel != null)
		{
			// Text panel is hidden when text is null or empty.
			uITutorialIndicator2.m_TextPanel.SetActive(!Str.IsEmpty(text));
			if (uITutorialIndicator2.m_Text != null && !Str.IsEmpty(text))
			{
				LocUtil.LocalizeAndAssignText(uITutorialIndicator2.m_Text, text);
			}
		}
		return uITutorialIndicator2.gameObject;
	}

	/// <summary>
	/// Centres a glow on the target, scaled to the target's size plus the tuned thickness and the
	/// caller's adjustment.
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
		UITutorialIndicator uITutorialIndicator = Resources.Load<UITutorialIndicator>("UI/Tutorial/TutorialGlowIndicator");
		if (uITutorialIndicator == null)
		{
			Debug.LogError(Str.Build("UITutorialIndicator.CreateIndicator: No asset at path \"Resources/", "UI/Tutorial/TutorialGlowIndicator", "\"."));
			return null;
		}
		UITutorialIndicator uITutorialIndicator2 = Object.Instantiate(uITutorialIndicator);
		RectTransform rectTransform2 = uITutorialIndicator2.transform as RectTransform;
		if (rectTransform2 == null)
		{
			Debug.LogError("UITutorialIndicator.CreateIndicator: Indicator does not have a rect transform.");
			Object.Destroy(uITutorialIndicator2);
			return null;
		}
		rectTransform2.SetParent(target.parent, worldPositionStays: false);
		rectTransform2.SetSiblingIndex(target.GetSiblingIndex());
		rectTransform2.position = target.position;
		RectTransform obj = rectTransform2;
		Vector2 anchoredPosition = rectTransform2.anchoredPosition;
		Vector2 vector = Core.Util.Vector2Mul(Vector2.one * 0.5f - rectTransform.pivot, rectTransform.rect.size) + offset;
		obj.anchoredPosition = anchoredPosition + vector;
		UITutorialIndicator uITutorialIndicator3 = uITutorialIndicator2;
		Rect rect2 = rectTransform.rect;
		float width = rect2.width;
		Rect rect3 = rectTransform.rect;
		// Must run before the scale below: it resizes this indicator's rect, and the scale divides
		// by that rect.
		uITutorialIndicator3.SelectBestGlowForAspect(width / rect3.height);
		float num = GSProperties.ByIdAsFloat("tutorial glow thickness");
		float x;
		Rect rect4 = rectTransform.rect;
		x = rect4.width + num + thicknessAdjustment.x;
		float y;
		Rect rect5 = rectTransform.rect;
		y = rect5.height + num + thicknessAdjustment.y;
		// Example: target 200x100, thickness 20, no adjustment gives 220x120. With a chosen glow
		// of 110x60, the scale is (2,2,1).
		rectTransform2.localScale = new Vector3(x / rectTransform2.rect.width, y / rectTransform2.rect.height, 1f);
		return uITutorialIndicator2.gameObject;
	}

	/// <summary>
	/// Keeps only the glow whose width/height ratio is nearest the target's active, with ties going
	/// to the earlier one, and sizes this rect to it. Does nothing when there are no glows.
	/// </summary>
	private void SelectBestGlowForAspect(float targetAspect)
	{
		if (m_Glows.Length <= 0)
		{
			return;
		}
		RectTransform rectTransform = base.transform as RectTransform;
		int num = 0;
		Rect rect = m_Glows[num].rect;
		float num2 = rect.width / m_Glows[num].rect.height;
		for (int i = 1; i < m_Glows.Length; i++)
		{
			Rect rect2 = m_Glows[i].rect;
			float num3 = rect2.width / m_Glows[i].rect.height;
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
