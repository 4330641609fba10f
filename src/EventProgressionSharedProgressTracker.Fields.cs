using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of EventProgressionSharedProgressTracker that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class EventProgressionSharedProgressTracker
{
	private bool m_CanCollectRewards;

	private ProgressionEvent m_Event;

	[SerializeField]
	private Text m_GoalProgressText;

	[SerializeField]
	private GameObject[] m_InGuildObjects;

	[SerializeField]
	private Button m_InfoButton;

	[SerializeField]
	private Button m_JoinGuildButton;

	private long m_JoinedGuildTimestamp;

	private long m_LastTimeSinceJoin;

	private int m_MinTimeSinceGuildJoin;

	[SerializeField]
	private Button m_NextRewardButton;

	[SerializeField]
	private GameObject[] m_NotInGuildObjects;

	[SerializeField]
	private Text m_ResourceEarnedText;

	[SerializeField]
	private Text m_ResourceNameText;

	[SerializeField]
	private Text m_SharedRewardTitleText;

	[SerializeField]
	private Image m_SliderFillImage;

	[SerializeField]
	private Slider m_TargetSlider;
}
