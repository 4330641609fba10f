/*
 * Positions and shows one tooltip in a stack of tooltips. Both OpenTooltip overloads first store
 * offsets and spacing, then pass a GSTooltip to SetToDisplayTooltip. DisplayTooltip chooses one of
 * two layouts: a sectional layout with an image when the tooltip has an image, and a centered
 * full-text layout otherwise. It then places the tooltip and triggers its panel's ZoopEvent.
 * Update hides the panel on a click or Escape.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class MultiTip : MonoBehaviour
{
	private void SetPosition(float xoffset, float yoffset, float spacing, float previousTipSizeY, int numberoftooltips)
	{
		if (this.m_RectTransform == null)
		{
			this.m_RectTransform = base.GetComponent<RectTransform>();
		}
		this.m_NumberOfTooltips = numberoftooltips;
		this.f_XOffset = xoffset;
		this.f_YOffset = yoffset;
		// The previous tip's height is added so this tip sits below it. For example, spacing 8 and
		// previousTipSizeY 40 give 48.
		this.f_Spacing = spacing + previousTipSizeY;
	}

	public void OpenTooltip(string tooltipID, float xoffset, float yoffset, float spacing, float previousTipSizeY, int numberoftooltips)
	{
		this.SetPosition(xoffset, yoffset, spacing, previousTipSizeY, numberoftooltips);
		GSTooltip gstooltip = GSStaticData<GSTooltip>.ByID(tooltipID);
		// An unknown ID is logged with this GameObject as context and nothing is shown, though the
		// position fields are already updated.
		if (gstooltip == null)
		{
			Debug.LogError(string.Format("Tooltip.OpenTooltip: Tooltip id \"{0}\" on GameObject {1} does not exist in the tooltip database.", tooltipID, base.gameObject.name), base.gameObject);
			return;
		}
		this.SetToDisplayTooltip(gstooltip);
	}

	public void OpenTooltip(GSTooltip customTooltip, float xoffset, float yoffset, float spacing, float previousTipSizeY, int numberoftooltips)
	{
		this.SetPosition(xoffset, yoffset, spacing, previousTipSizeY, numberoftooltips);
		this.SetToDisplayTooltip(customTooltip);
	}

	public void SetToDisplayTooltip(GSTooltip tooltip)
	{
		this.m_TooltipToDisplay = tooltip;
		// A null tooltip leaves the display unchanged.
		if (this.m_TooltipToDisplay != null)
		{
			this.DisplayTooltip();
		}
	}

	/// <summary>
	/// Requires m_TooltipToDisplay to be set, which SetToDisplayTooltip ensures; the field is
	/// cleared at the end, so each call displays exactly one tooltip.
	/// </summary>
	public void DisplayTooltip()
	{
		if (!global::Core.Str.IsEmpty(this.m_TooltipToDisplay.image))
		{
			this.InitializeSectionalText();
			this.SetImage();
		}
		else
		{
			this.InitializeFullText();
		}
		float canvasScale = global::Core.Util.GetCanvasScale(this.m_RectTransform);
		this.m_MainPanel.gameObject.SetActive(true);
		// Briefly activating the panel and forcing a canvas update gets its layout computed while
		// it stays hidden.
		Canvas.ForceUpdateCanvases();
		this.m_MainPanel.gameObject.SetActive(false);
		RectTransform component = this.m_MainPanel.GetComponent<RectTransform>();
		// The spacing is subtracted from the Y offset. For example, yoffset 10 and f_Spacing 48
		// give an anchored Y of -38.
		this.m_RectTransform.anchoredPosition = new Vector2(this.f_XOffset, this.f_YOffset + this.f_Spacing * -1f);
		this.m_MainPanel.ZoopEvent(true);
		this.m_TooltipToDisplay = null;
	}

	private void InitializeFullText()
	{
		this.m_FullHeaderText.gameObject.SetActive(true);
		this.m_FullInfoText.gameObject.SetActive(true);
		this.m_SectionalHeaderText.gameObject.SetActive(false);
		this.m_SectionalInfoText.gameObject.SetActive(false);
		this.m_Image.gameObject.SetActive(false);
		// Full text is centered with a small left padding of 16.
		this.m_VerticalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
		this.m_VerticalLayoutGroup.padding.left = 16;
		LocUtil.AssignText(this.m_FullHeaderText, this.m_TooltipToDisplay.localizedHeaderText);
		LocUtil.AssignText(this.m_FullInfoText, this.m_TooltipToDisplay.localizedInfoText);
	}

	private void InitializeSectionalText()
	{
		this.m_FullHeaderText.gameObject.SetActive(false);
		this.m_FullInfoText.gameObject.SetActive(false);
		this.m_SectionalHeaderText.gameObject.SetActive(true);
		this.m_SectionalInfoText.gameObject.SetActive(true);
		this.m_Image.gameObject.SetActive(false);
		this.m_VerticalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
		// A left padding of 120, versus 16 for full text, leaves room on the left when the image
		// is shown.
		this.m_VerticalLayoutGroup.padding.left = 120;
		LocUtil.AssignText(this.m_SectionalHeaderText, this.m_TooltipToDisplay.localizedHeaderText);
		LocUtil.AssignText(this.m_SectionalInfoText, this.m_TooltipToDisplay.localizedInfoText);
	}

	private void SetImage()
	{
		this.InitializeSectionalText();
		this.m_Image.gameObject.SetActive(true);
		this.m_Image.SetSprite(this.m_TooltipToDisplay.image, false);
	}

	private void Update()
	{
		// The panel is hidden on the press of the left mouse button or the release of Escape,
		// checked every frame.
		if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
		{
			this.m_MainPanel.ZoopEvent(false);
		}
	}
}
