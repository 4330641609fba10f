using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of MapMissionPicker that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class MapMissionPicker
{
	private bool m_AnimatedClear;

	private bool m_Animating;

	private float m_AnimationDuration;

	private float m_AnimationTimer;

	[SerializeField]
	private Image m_BottomEdgeGradient;

	private float m_ContentHeight;

	private float m_FromVerticalPosition;

	private bool m_IsClear;

	public Text m_LocationName;

	private float m_MissionPanelBossHeight;

	[SerializeField]
	private MapMissionPanelBoss m_MissionPanelBossPrefab;

	private float m_MissionPanelHeight;

	[SerializeField]
	private MapMissionPanel m_MissionPanelPrefab;

	private MapMissionPanel[] m_MissionPanels = new MapMissionPanel[0];

	private System.Action<int> m_MissionSelectAction;

	[SerializeField]
	private GameObject m_RewardsResetPanel;

	[SerializeField]
	private Text m_RewardsResetText;

	[SerializeField]
	private ScrollRect m_ScrollRect;

	[SerializeField]
	private MapMissionPanel m_SelectedMission;

	[SerializeField]
	private UITintable m_Tint;

	private float m_ToVerticalPosition;

	[SerializeField]
	private Image m_TopEdgeGradient;

	private float m_ViewportHeight;
}
