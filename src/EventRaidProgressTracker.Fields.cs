using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of EventRaidProgressTracker that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class EventRaidProgressTracker
{
	private ProgressionEvent m_Event;

	private List<GSProgressionEventGoal> m_Goals = new List<GSProgressionEventGoal>();

	[SerializeField]
	private Text m_ResourceCountText;

	[SerializeField]
	private RectTransform m_ResourceEarnedContainer;

	[SerializeField]
	private Text m_ResourceEarnedText;

	[SerializeField]
	private Text m_ResourceNameText;

	[SerializeField]
	private RectTransform m_RewardItemParent;

	[SerializeField]
	private GameObject m_RewardItemPrefab;

	[SerializeField]
	private List<listItem_EventRaidReward> m_RewardItems = new List<listItem_EventRaidReward>();

	[SerializeField]
	private float m_SliderAnimationDuration;

	[SerializeField]
	private Slider m_TargetSlider;
}
