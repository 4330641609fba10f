using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of EventProgressionTootip that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class EventProgressionTootip
{
	private bool m_Closing;

	[SerializeField]
	private GameObject m_CollectContainer;

	private bool m_Collected;

	[SerializeField]
	private Text m_DescriptionText;

	private GSProgressionEventGoal m_GoalData;

	[SerializeField]
	private SpriteSwapper m_Image;

	private long m_Progress;

	[SerializeField]
	private RectTransform m_RectTransform;

	[SerializeField]
	private RectTransform m_TargetTransform;

	[SerializeField]
	private Text m_TitleText;

	private GSTooltip m_Tooltip;

	[SerializeField]
	private float m_YOffset;

	[SerializeField]
	private ZoopAnimation m_ZoopAnimation;
}
