/*
 * Builds one row of a tournament week reward table: a rank or rank range label, background
 * styling, an optional rank banner, and horizontal reward entries for each reward item. Pack
 * rewards are expanded through CraftingDB.FlattenItem with AddHeroReward as its callback, which
 * can put the weekly hero for this row's tier ahead of the item. Setup sets m_Tier and the
 * weeklyHeroRewardAdded flag before the reward loop, because the callback reads both.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_PvpTournyWeekReward : MonoBehaviour
{
	public Text txtRankRange;
	public Transform horizontalRewardsParent;
	public GameObject playerBG;
	public SpriteSwapper imgBG;

	[SerializeField] private SpriteSwapper m_RankBG;
	[SerializeField] private string[] m_Banners;

	/// <summary>
	/// Tier passed to Setup; it is matched against the keys of weekHeroRewardIDs.
	/// </summary>
	int m_Tier = 0;

	bool weeklyHeroRewardAdded = false;
	public void Setup(int minRank, int maxRank, DB.PvpDB.pvpTournyRewardItem[] rewardItems, bool isPlayersRank, bool lightenBG, int tier)
	{
		// Only a row whose range starts at rank 1 leaves the flag cleared, so only that row can
		// receive the weekly hero, and at most once per Setup.
		weeklyHeroRewardAdded = (minRank == 1) ? false : true;

		if (minRank == maxRank)
			txtRankRange.text = minRank.ToString();
		else
			txtRankRange.text = minRank + "-" + maxRank;

		playerBG.SetActive(isPlayersRank);
		m_Tier = tier;

		imgBG.SetSprite("Bg_RoundedPanel_" + (lightenBG ? "Dark" : "Light"));

		imgBG.myImg.color = !lightenBG ? ColorConstants.FromHex("#5D79B7FF") : Color.white;

		if (m_RankBG != null)
		{
			// The banner index is maxRank - 1, so a range ending at 3 uses the third sprite name,
			// shown only when the array has at least three entries.
			if (m_Banners.Length >= maxRank)
			{
				m_RankBG.gameObject.SetActive(true);
				m_RankBG.SetSprite(m_Banners[maxRank - 1]);
			}
			else
			{
				m_RankBG.gameObject.SetActive(false);
			}
		}

		if (rewardItems != null)
		{
			for (int i = 0; i < rewardItems.Length; i++)
			{
				if (rewardItems[i] != null)
				{
					var itemData = DB.ItemDB.GetItem(rewardItems[i].itemID);
					if (itemData != null)
					{
						//guaranteed heroes are the only pack type we currently show as an individual reward
						if (itemData.category == (int)ItemCategory.Pack)
						{
							//chance isn't calculated to show here
							List<GSItem> heroPacks = DB.CraftingDB.FlattenItem(itemData.ID, AddHeroReward);
							if (heroPacks != null)
							{
								foreach (var item in heroPacks)
								{
									listItem_HorizontalReward horz = listItem_HorizontalReward.InstantiateAsItem(item, rewardItems[i].quantity);
									horz.transform.SetParent(horizontalRewardsParent, false);
									horz.transform.localScale = Vector3.one;
									horz.transform.rotation = Quaternion.identity;
								}
							}
						}
						else
						{
							listItem_HorizontalReward horz = listItem_HorizontalReward.InstantiateAsItem(itemData, rewardItems[i].quantity);
							horz.transform.SetParent(horizontalRewardsParent, false);
							horz.transform.localScale = Vector3.one;
							horz.transform.rotation = Quaternion.identity;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The flag is set before the lookup, so the first call uses up the chance even when no tier
	/// matches, and later calls return only the item. On a match, the hero's item comes first,
	/// followed by itemToCheck.
	/// </summary>
	public List<GSItem> AddHeroReward(GSItem itemToCheck)
	{
		if (!weeklyHeroRewardAdded)
		{
			weeklyHeroRewardAdded = true;
			var cache = BrawlManager.Instance.GetBrawlCache();
			if (cache != null && itemToCheck != null && cache.parentResponse != null && cache.parentResponse.weekHeroRewardIDs != null)
			{
				// returns hero before the hero piece is returned
				foreach (var tiers in cache.parentResponse.weekHeroRewardIDs)
				{
					if (tiers.Value != Str.EMPTY && m_Tier == tiers.Key)
					{
						return new List<GSItem>() { DB.ItemDB.GetItem(GSCharacter.ByID(tiers.Value).itemID), itemToCheck };
					}
				}
			}
		}
		return new List<GSItem>() { itemToCheck };
	}
}
