using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The gauntlet chest info's scene references and state: the league shown with its header and chest,
// the reward rows, the chest's reset timer, and the reward groups (by category and rarity) that the
// rows show.
public partial class submenu_GauntletInfo
{
	private partial class RewardNode
	{
		public ItemCategory m_Category;
		public int m_Rarity;
		public List<GSItem> m_Items;
		public int m_MinQuantity;
		public int m_MaxQuantity;
		public float m_Chance;
		public int m_ChanceRating;
	}

	public Text m_ResetTimerText;
	[SerializeField] private listItem_LeagueHeader m_LeagueHeader;
	[SerializeField] private SpriteSwapper m_LeagueChest;
	[SerializeField] private Button m_LeftButton;
	[SerializeField] private Button m_RightButton;
	[SerializeField] private listItem_GauntletRewardInfo[] m_GauntletRewards;
	[SerializeField] private GameObject m_GauntletRewardsLowerRow;

	private int m_CategoryCount;
	private int m_CurrentLeague;
}
