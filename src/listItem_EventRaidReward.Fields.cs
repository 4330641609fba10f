using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of listItem_EventRaidReward that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class listItem_EventRaidReward
{
	[SerializeField]
	private SpriteSwapper m_BackgroundImage;

	[SerializeField]
	private Button m_Button;

	[SerializeField]
	private GameObject m_CollectedState;

	private ProgressionEvent m_EventData;

	private GSProgressionEventGoal m_GoalData;

	[SerializeField]
	private SpriteSwapper m_GoalIcon;

	private bool m_GoalIsComplete;

	private ProgressionEventProgress m_Progress;

	[SerializeField]
	private GameObject m_UncollectedState;
}
