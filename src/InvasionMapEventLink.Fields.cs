using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of InvasionMapEventLink that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class InvasionMapEventLink
{
	[SerializeField]
	private Text m_CurrentPhaseText;

	private InvasionEvent m_Event;

	[SerializeField]
	private Text m_HuntTargetText;

	private string m_InitialPhase;

	[SerializeField]
	private GameObject m_PhaseCompletePanelObject;

	[SerializeField]
	private Text m_PhaseCompleteText;

	[SerializeField]
	private Text m_PhaseCompleteTimerText;

	[SerializeField]
	private RectTransform m_TextPanel;

	[SerializeField]
	private Text m_TimerText;

	private float m_UpdateTimer;

	[SerializeField]
	private InvasionWaveTooltip m_WaveTooltip;

	[SerializeField]
	private InvasionWaveTooltip m_WaveTooltipPrefab;

	private Dictionary<int, SpriteSwapper> m_ZoneIcons;

	private Dictionary<int, RectTransform> m_ZoneLocators;

	[SerializeField]
	private Image m_ZoneLockedImage;

	[SerializeField]
	private Transform m_ZoneMarker;

	[SerializeField]
	private SpriteSwapper m_ZoneMarkerImage;

	[SerializeField]
	private Text m_ZoneText;
}
