/*
 * A selectable widget for one titan phase. Setup picks a titan image from the event's affinity and
 * the phase name, marks the current phase with an arrow, greys the image when the team for that
 * phase can't be edited, and sets the label. Clicks and holds both report the widget's phase to
 * callbacks given in Setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class RaidEventTitanPhaseWidget : MonoBehaviour
{
	/// <summary>
	/// These names are used in the image path, and a phase missing from this map makes the lookup
	/// in Setup throw KeyNotFoundException.
	/// </summary>
	static RaidEventTitanPhaseWidget()
	{
		PHASE_NAMES = new Dictionary<GSRaidEventPhase.TitanPhase, string>
		{
			{
				GSRaidEventPhase.TitanPhase.Dormant,
				"Dormant"
			},
			{
				GSRaidEventPhase.TitanPhase.Awoken,
				"Active"
			},
			{
				GSRaidEventPhase.TitanPhase.Enraged,
				"Enraged"
			}
		};
	}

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
		m_Button.onHold.AddListener(OnButtonHeld);
	}

	public void Setup(RaidEventData eventData, GSRaidEventPhase.TitanPhase phase, Action<GSRaidEventPhase.TitanPhase> onClick, Action<GSRaidEventPhase.TitanPhase> onHold)
	{
		m_EventData = eventData;
		m_Phase = phase;
		m_OnClickCallback = onClick;
		m_OnHoldCallback = onHold;
		string arg = PHASE_NAMES[m_Phase];
		string sprite = string.Format(TITAN_PHASE_IMAGE_FORMAT, m_EventData.Event.TitanAffinity, arg);
		m_TitanImage.SetSprite(sprite, false);
		GSRaidEventPhase.TitanPhase currentTitanPhase = m_EventData.GetCurrentTitanPhase();
		m_ArrowIndicator.SetActive(m_Phase == currentTitanPhase);
		UpdateSaturation();
		m_PhaseText.text = LocUtil.Localize("TXT_UI_RaidEvent_TitanPhase", (int)(m_Phase + 1));
	}

	public void SetActive(bool state)
	{
		for (int i = 0; i < m_SelectedObjects.Length; i++)
		{
			// Null slots in the array are skipped.
			if (!(m_SelectedObjects[i] == null))
			{
				m_SelectedObjects[i].SetActive(state);
			}
		}
	}

	/// <summary>
	/// Reads edit permission from the event data on each call, so it can be rerun alone after that
	/// permission changes.
	/// </summary>
	public void UpdateSaturation()
	{
		bool state = m_EventData.CanEditTeamForPhase(m_Phase);
		UIDesaturater.SetDesaturated(m_TitanImage.gameObject, !state);
	}

	private void OnButtonClicked()
	{
		if (m_OnClickCallback != null)
		{
			m_OnClickCallback(m_Phase);
		}
	}

	private void OnButtonHeld()
	{
		if (m_OnHoldCallback != null)
		{
			m_OnHoldCallback(m_Phase);
		}
	}
}
