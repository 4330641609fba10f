/*
 * Shows a single stat tooltip near the mouse. OpenTooltip only stores the tooltip record and three
 * footer strings, and the next Update calls DisplayTooltip, which fills the panel, measures it,
 * positions it and clears the stored record so it is shown once. A mouse press or Escape hides the
 * panel through ZoopEvent(false), and the static Get returns the instance most recently woken.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Core;

public partial class StatTooltip : MonoBehaviour
{
	// Statics...
	private static StatTooltip s_Singleton;

	//---------------------------------------------------------------------------------------------
	public static StatTooltip Get()
	{
		return s_Singleton;
	}

	//---------------------------------------------------------------------------------------------
	public void OpenTooltip(string tooltipID, string localizedFooterText, string localizedGearFooterText, string localizedTalentFooterText) 
	{
		GSTooltip tooltip = GSStaticData<GSTooltip>.ByID(tooltipID);
		if (tooltip == null)
		{
			Debug.LogError(string.Format("StatTooltip.OpenTooltip: Tooltip id \"{0}\" on GameObject {1} does not exist in the tooltip database.", tooltipID, gameObject.name), gameObject);
			return;
		}

		// An unknown id is logged and leaves any pending tooltip untouched.
		OpenTooltip(tooltip, localizedFooterText, localizedGearFooterText, localizedTalentFooterText);
	}

	//---------------------------------------------------------------------------------------------
	public void OpenTooltip(GSTooltip tooltip, string localizedFooterText, string localizedGearFooterText, string localizedTalentFooterText)
	{
		m_TooltipToDisplay = tooltip;
		m_LocalizedFooterText=localizedFooterText;
		m_LocalizedGearFooterText = localizedGearFooterText;
		m_LocalizedTalentFooterText = localizedTalentFooterText;
	}

	private void DisplayTooltip() 
	{
		
		m_Image.SetSprite(m_TooltipToDisplay.image);

		LocUtil.AssignText(m_HeaderText, m_TooltipToDisplay.localizedHeaderText);
		LocUtil.AssignText(m_InfoText, m_TooltipToDisplay.localizedInfoText);

		m_FooterText.text = m_LocalizedFooterText;
		m_FooterTextGear.text = m_LocalizedGearFooterText;
		m_FooterTextTalent.text = m_LocalizedTalentFooterText;

		m_FooterText.gameObject.SetActive(!Str.IsEmpty(m_FooterText.text));
		m_FooterTextGear.gameObject.SetActive(!Str.IsEmpty(m_FooterTextGear.text));
		m_FooterTextTalent.gameObject.SetActive(!Str.IsEmpty(m_FooterTextTalent.text));

		if (m_RectTransform == null)
		{
			m_RectTransform = GetComponent<RectTransform>();
		}

		float scale = Util.GetCanvasScale(m_RectTransform);
		// The panel is switched on just long enough to rebuild the layout, so the rect sizes read
		// below match the new text; it is switched off again before ZoopEvent(true) brings it in.
		m_MainPanel.gameObject.SetActive(true);
		LayoutRebuilder.ForceRebuildLayoutImmediate(m_RectTransform);
		Canvas.ForceUpdateCanvases();
		m_MainPanel.gameObject.SetActive(false);


		RectTransform mainPanelRectTransform = m_MainPanel.GetComponent<RectTransform>();
		// Positions are in canvas units, so mouse and screen sizes are divided by the canvas
		// scale; with scale 2, mouse (400, 300), a 1920×1080 screen and a 300×200 panel, x = 195
		// is raised to the lower bound 302 and y = 155 stays within 2..338.
		m_RectTransform.anchoredPosition = new Vector2(Mathf.Clamp(Input.mousePosition.x / scale - 5.0f, mainPanelRectTransform.rect.width+2, Screen.width / scale - 2), 
		                                               Mathf.Clamp(Input.mousePosition.y / scale + 5.0f, 2, Screen.height / scale - mainPanelRectTransform.rect.height - 2));


		m_MainPanel.ZoopEvent(true);
		m_TooltipToDisplay = null;
	}

	//---------------------------------------------------------------------------------------------
	void Awake() 
	{
		s_Singleton = this;
		m_MainPanel.gameObject.SetActive(false);
	}

	//---------------------------------------------------------------------------------------------
	void OnDestroy() 
	{
		s_Singleton = null;
	}

	//---------------------------------------------------------------------------------------------
	void Update() 
	{
		// The close check runs before the pending display, so a tooltip requested in the same
		// frame as a click is still shown.
		if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
		{
			m_MainPanel.ZoopEvent(false);
		}
		if (m_TooltipToDisplay != null)
		{
			DisplayTooltip();
		}
	}

}
