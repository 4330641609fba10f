using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of EventPointRuleTooltip that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class EventPointRuleTooltip
{
	private static EventPointRuleTooltip s_Singleton;

	[SerializeField]
	private GameObject m_CurrentBonusContainer;

	[SerializeField]
	private Text m_CurrentBonusText;

	[SerializeField]
	private Text m_DetailsText;

	[SerializeField]
	private SpriteSwapper m_ItemIcon;

	[SerializeField]
	private ZoopAnimation m_MainPanel;

	[SerializeField]
	private RectTransform m_RectTransform;

	[SerializeField]
	private Text m_TitleText;

	private EventPointRuleTooltip.TooltipData m_TooltipData;

	[SerializeField]
	private Text m_YourItemsText;
}
