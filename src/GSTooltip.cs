/*
 * Holds a tooltip's text and images and whether it may be shown only once. The seen state lives in
 * PlayerPrefs under a key built from a fixed prefix and the tooltip id. MarkAsSeen writes that key
 * and CanBeShown reads it, and both ignore it for tooltips that are not once-only.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class GSTooltip : GSStaticData<GSTooltip>
{
	static readonly string SEEN_TOOLTIP_PREFKEY = "SeenTooltipWithID_";
	public string image;
	public string heroCard;
	public string heroToken;
	public string headerText = string.Empty;
	public string infoText = string.Empty;
	public string quantityText = string.Empty;
	public bool onlyShowOnce;

	public string localizedHeaderText
	{
		get
		{
			// The localized header is cached after the first read. An empty result is localized
			// again on the next read, and the setter replaces the cached value.
			if(string.IsNullOrEmpty(m_LocalizedHeaderText))
			{
				m_LocalizedHeaderText = LocUtil.Localize(headerText);
			}
			return m_LocalizedHeaderText;
		}
		set
		{
			m_LocalizedHeaderText = value;
		}
	}

	public string localizedInfoText
	{
		get
		{
			if(string.IsNullOrEmpty(m_LocalizedInfoText))
			{
				m_LocalizedInfoText = LocUtil.Localize(infoText);
			}
			return m_LocalizedInfoText;
		}
		set
		{
			m_LocalizedInfoText = value;
		}
	}
	string m_LocalizedHeaderText;
	string m_LocalizedInfoText;

	public string seenTooltipPrefKey
	{
		get
		{
			return Core.Str.Build(SEEN_TOOLTIP_PREFKEY, id);
		}
	}

	/// <summary>
	/// An id with no tooltip row gives false.
	/// </summary>
	public static bool CanTooltipBeShown(string tooltipID)
	{
		GSTooltip tooltip = ByID(tooltipID);

		if(tooltip == null)
		{
			return false;
		}
		
		return tooltip.CanBeShown();
	}

	public void MarkAsSeen()
	{
		if(!onlyShowOnce)
		{
			return;
		}

		PlayerPrefs.SetInt(seenTooltipPrefKey, 1);
	}

	public bool CanBeShown()
	{
		return !onlyShowOnce || PlayerPrefs.GetInt(seenTooltipPrefKey, 0) == 0;
	}
}
