using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The defeat screen: the heroes' experience rows, the chat bubble with its message and tip, and the
// world map button.
public partial class DefeatSequence
{
	public GameObject m_RewardUnitListItemPrefab;
	public Transform m_UnitRewardArea;
	public GameObject m_ChatBubble;
	public Text chatBubbleText;
	public Text helpText;
	public Button m_WorldMapButton;
	public CanvasGroup canvasGroup;

	private List<listItem_RewardUnit> m_RewardUnits = new List<listItem_RewardUnit>();
}
