/*
 * Drives one titan-phase tile in the raid event UI. Setup must run before UpdateSaturation,
 * because both read the stored event data. Setup picks the phase sprite, shows the arrow only on
 * the event's current phase, greys the image when the team for that phase cannot be edited, and
 * sets the phase label. Button listeners are wired once in Awake. They forward clicks and holds to
 * whichever callbacks the latest Setup supplied, passing this tile's phase.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class RaidEventTitanPhaseWidget : MonoBehaviour
{
	private const string TITAN_PHASE_IMAGE_FORMAT = "Hero_{0}_God{1}";

	[SerializeField] private SpriteSwapper m_TitanImage = null;
	[SerializeField] private GameObject[] m_SelectedObjects = null;
	[SerializeField] private GameObject m_ArrowIndicator = null;
	[SerializeField] private Text m_PhaseText = null;
	[SerializeField] private Core.UI.ButtonBehaviour m_Button = null;

	private RaidEventData m_EventData = null;
	private GSRaidEventPhase.TitanPhase m_Phase = GSRaidEventPhase.TitanPhase.Dormant;
	private Action<GSRaidEventPhase.TitanPhase> m_OnClickCallback = null;
	private Action<GSRaidEventPhase.TitanPhase> m_OnHoldCallback = null;

	/// <summary>
	/// Maps each phase to its sprite suffix, and Awoken uses "Active". Setup throws
	/// KeyNotFoundException for a phase that is not listed here.
	/// </summary>
	private static readonly Dictionary<GSRaidEventPhase.TitanPhase, string> PHASE_NAMES = new Dictionary<GSRaidEventPhase.TitanPhase, string>()
	{
		{ GSRaidEventPhase.TitanPhase.Dormant, "Dormant" },
		{ GSRaidEventPhase.TitanPhase.Awoken, "Active" },
		{ GSRaidEventPhase.TitanPhase.Enraged, "Enraged" }
	};

	public GSRaidEventPhase.TitanPhase Phase { get { return m_Phase; } }

	void Awake()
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

		string phaseName = PHASE_NAMES[m_Phase];
		// For Enraged this gives "Hero_<affinity>_GodEnraged", with the event's TitanAffinity
		// filling the first slot.
		string spriteName = string.Format(TITAN_PHASE_IMAGE_FORMAT, m_EventData.Event.TitanAffinity, phaseName);
		m_TitanImage.SetSprite(spriteName, false);

		GSRaidEventPhase.TitanPhase currentPhase = m_EventData.GetCurrentTitanPhase();
		m_ArrowIndicator.SetActive(m_Phase == currentPhase);
		UpdateSaturation();
		// The enum value is shifted by one, so a value of 0 is shown as phase 1.
		m_PhaseText.text = LocUtil.Localize("TXT_UI_RaidEvent_TitanPhase", (int)m_Phase + 1);
	}

	public void SetActive(bool state)
	{
		for(int i = 0; i < m_SelectedObjects.Length; ++i)
		{
			if (m_SelectedObjects[i] == null)
				continue;

			m_SelectedObjects[i].SetActive(state);
		}
	}

	public void UpdateSaturation()
	{
		bool canEdit = m_EventData.CanEditTeamForPhase(m_Phase);
		UIDesaturater.SetDesaturated(m_TitanImage.gameObject, !canEdit);
	}

	void OnButtonClicked()
	{
		if(m_OnClickCallback != null)
		{
			m_OnClickCallback(m_Phase);
		}
	}

	void OnButtonHeld()
	{
		if(m_OnHoldCallback != null)
		{
			m_OnHoldCallback(m_Phase);
		}
	}
}
