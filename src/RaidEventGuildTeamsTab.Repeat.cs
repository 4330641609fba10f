/*
 * A tab for one titan phase. Setup stores the event data, phase and callback, labels the tab with
 * the phase's numeric value plus one, and sets an icon from the titan's affinity. Clicks report
 * the phase back through the callback.
 */
using System;
using UnityEngine;

public partial class RaidEventGuildTeamsTab : MonoBehaviour
{
	public GSRaidEventPhase.TitanPhase Phase
	{
		get
		{
			return m_Phase;
		}
	}

	private void Awake()
	{
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public void Setup(RaidEventData eventData, GSRaidEventPhase.TitanPhase phase, Action<GSRaidEventPhase.TitanPhase> onClick)
	{
		m_EventData = eventData;
		m_Phase = phase;
		m_OnClickCallback = onClick;
		m_Text.text = LocUtil.Localize("TXT_UI_RaidEvent_TitanPhase", (int)(m_Phase + 1));
		string sprite = string.Format(ICON_FORMAT, m_EventData.Event.TitanAffinity);
		m_TitanImage.SetSprite(sprite, false);
	}

	public void SetActive(bool state)
	{
		// True hides the inactive overlay, and false shows it.
		m_InactiveObject.SetActive(!state);
	}

	private void OnButtonClicked()
	{
		if (m_OnClickCallback != null)
		{
			m_OnClickCallback(m_Phase);
		}
	}
}
