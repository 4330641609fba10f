using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The reward tooltip's panel, header, reward list item prefab and where the items go, the rewards
// listed, the side quest whose XP is added, and the position it opens at when not at the pointer.
public partial class RewardTooltip
{
	public partial class RewardTTItem
	{
		public GSItem item;
		public int quantity;
		public int minquantity;
		public int maxquantity;
	}

	public ZoopAnimation m_MainPanel;
	public Text headerText;
	public GameObject pvpRewardListItemPrefab;
	public Transform rewardSpawnPoint;

	public DB.SideQuestDB.SideQuest currentSideQuest;

	private RectTransform m_RectTransform;
	private List<RewardTTItem> rewardItems = new List<RewardTTItem>();
	private List<GameObject> currentRewards = new List<GameObject>();
	private Vector2? m_OverridePosition;
}
