/*
 * Shows the PvP tournament rewards for one tier: a list row for each rank bracket, plus the hero
 * granted by the best-ranked bracket, with rarity details and a 3D model. OnEnable fetches the
 * brawl and opens at its tier, and the arrow buttons step displayedTier and rebuild everything.
 * AddHeroReward is the callback handed to CraftingDB.FlattenItem. Its flag weeklyHeroRewardAdded
 * is reset on each rebuild, so only its first call per rebuild can add the weekly hero. OnDisable
 * clears the list and destroys the model children, while OnMenuClose unloads the loaded model.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using UnityEngine.UI;
using Lorvitor.UI;
using DG.Tweening;
using DB;
using I2.Loc;
using GameSparks.Core;

public partial class subMenu_PvpTournamentRewards : SubMenu
{
	/// <summary>
	/// Each access searches for the parent MenuWindow, so these resolve only while the object sits
	/// under one.
	/// </summary>
	FriendBanner m_RarityBanner { get { return GetComponentInParent<MenuWindow>().summaryPanel.banner; } }
	Image m_RarityGem { get { return GetComponentInParent<MenuWindow>().summaryPanel.gemIcon; } }
	RollingNumbersBase m_LeagueHeader { get { return GetComponentInParent<MenuWindow>().summaryPanel.leagueLabel; } }
	Text m_CharacterRarity { get { return GetComponentInParent<MenuWindow>().summaryPanel.cardRarity; } }
	[SerializeField]
	Button buttArrowUp;
	[SerializeField]
	Button buttArrowDown;
	[SerializeField]
	Text txtTrophies;

	[SerializeField]
	GameObject star1, star2, star3, star4, star5;
	[SerializeField]
	RectTransform m_RewardsBox;

	private void ShowTournamentRewards(int tournyTier)
	{
		stars = new List<GameObject> { star1, star2, star3, star4, star5 };
		displayedTier = tournyTier;
		listRewards.Clear();
		weeklyHeroRewardAdded = false;
		// Down is enabled only above tier 1. Up is enabled only when the database has a next tier,
		// which is what stops the arrow handlers from stepping out of range.
		buttArrowDown.interactable = displayedTier > 1;
		buttArrowUp.interactable = PvpDB.GetPVPTier(displayedTier + 1) != null;
		var rewards = PvpDB.GetTournamentRewards(tournyTier);
		var tier = PvpDB.GetPVPTier(tournyTier);

		// UI
		m_LeagueHeader.SetSprite(PvpDB.GetLeagueAccountBanner(tournyTier));


		if (tier != null)
		{
			LocUtil.LocalizeAndAssignText(txtTournyName, Localize.TermModification.ToUpper, "TXT_SCRIPTS_League_TierLeague", tier.localizedName);

			// Tier ID 7 shows an open-ended range such as "minTrophy+" instead of a min-max pair.
			if (tier.ID == 7)
				txtTrophyRange.text = tier.minTrophy + "+";
			else
				txtTrophyRange.text = tier.minTrophy + " - " + tier.maxTrophy;
		}

		// Alternates per row: the first row gets false, the second true, and so on.
		bool col2 = false;
		foreach (var reward in rewards)
		{
			var alt = false;
			listItem_PvpTournyWeekReward item = listItem_PvpTournyWeekReward.Instantiate(
					reward.rankMin, reward.rankMax, reward.rewards, alt, col2, displayedTier);

			listRewards.AddItem(item.gameObject.GetComponent<RectTransform>());

			col2 = !col2;
		}

		//----------------------------------------------
		#region Showing hero info

		// Getting the already existing parent of heroes, in which they are placed even before the first active hero.
		Vector3 rightPos = VillageManager.Instance.m_HeroModelAnchorRight.position;
		// Parenting without keeping world position places the anchor relative to the rewards box.
		// Reparenting while keeping world position then holds that spot, and only its x is copied
		// back onto the saved position.
		VillageManager.Instance.m_HeroModelAnchorRight.SetParent(m_RewardsBox.transform, false);
		VillageManager.Instance.m_HeroModelAnchorRight.SetParent(VillageManager.Instance.m_HeroModelAnchor.parent, true);
		VillageManager.Instance.m_HeroModelAnchorRight.localScale = Vector3.one;	// Too big, I don't know why
		{
			// We need only X coordinate.
			rightPos.x = VillageManager.Instance.m_HeroModelAnchorRight.position.x;
			VillageManager.Instance.m_HeroModelAnchorRight.position = rightPos;
		}

		//----------------------------------------------
		PvpDB.pvpTournyReward highestRankReward = rewards.Aggregate((x, y) => x.rankMin >= y.rankMin ? y : x);
		// Right Model
		List<GSItem> items = new List<GSItem>();
		foreach ( var rando in highestRankReward.rewards )
		{
			// Because AddHeroReward sets its flag on first use, only the first flattened reward
			// can get the weekly hero prepended.
			items.AddRange(CraftingDB.FlattenItem(rando.itemID, AddHeroReward ));
		}
		foreach (var item in items)
		{
			// Only the first category-3 item is shown; the break follows it even when no character
			// matches.
			if (item.category == 3)
			{
				// The class ID comes from val1 of the item's first attribute.
				var classID = ItemDB.GetItemAttributes(item.ID)[0].val1;
				var character = GSCharacter.ByClassID(classID);

				if (character != null)
				{
					// Show character
					Vector3 localPosition = new Vector3(0, 0.8f, 0);
					float scale = 0.8f;
					characterName.text = character.localizedDisplayName.ToUpper() + " " + character.localizedName.ToUpper();
					m_CharacterRarity.text = character.rarityName.ToUpper();
					m_CharacterRarity.color = ColorConstants.RarityColor(character.rarity);
					// The sprite name is built from rarity, e.g. rarity 4 gives "Gem_Big_04".
					m_RarityGem.SetSprite("Gem_Big_0" + character.rarity);
					if (m_RarityBanner != null)
					{
						m_RarityBanner.Initialize(character);
					}
					// Rarity 3 activates the first three stars and hides the other two.
					for (int i = 0; i < stars.Count; i++)
					{
						stars[i].SetActive(i < character.rarity);
					}

					foreach (Transform transform in VillageManager.Instance.m_HeroModelAnchor)
						GameObject.Destroy(transform.gameObject);

					foreach (Transform transform in VillageManager.Instance.m_HeroModelAnchorRight)
						GameObject.Destroy(transform.gameObject);

					// The previous model is unloaded before the new one loads. displayedClassID is
					// kept so OnMenuClose can unload it later.
					MenuModelLoader.Unload3DModel(displayedClassID);
					displayedClassID = classID;

					MenuModelLoader.Load3DModel(displayedClassID,
						VillageManager.Instance.m_HeroModelAnchorRight.transform, localPosition, Quaternion.Euler(0, -30, 0),
						scale, GetComponentInParent<Canvas>().worldCamera, this.gameObject,
						delegate(GameObject go)
						{
							// Loading finishes later, so the callback checks that the model and
							// this menu still exist.
							if (go != null && this.gameObject != null)
							{
								go.name = "PVPTourny hero";
								MenuModelLoader.ClampHeight(go, scale, 5.0f);
							}
						});
				}
				break;
			}
		}
		#endregion
		DB.StoryDB.DoTutorialStoryIfNotDone("PvP Rewards");
	}

	bool weeklyHeroRewardAdded = false;
	public List<GSItem> AddHeroReward(GSItem itemToCheck)
	{
		// After the first call per rebuild this returns just itemToCheck.
		if (!weeklyHeroRewardAdded)
		{
			weeklyHeroRewardAdded = true;
			var brawl = BrawlManager.Instance.GetBrawlCache();
			if (brawl != null && itemToCheck != null && brawl.parentResponse != null && brawl.parentResponse.weekHeroRewardIDs != null)
			{
				foreach (var item in brawl.parentResponse.weekHeroRewardIDs)
				{
					// Matches the entry keyed by the displayed tier with a non-empty hero ID. The
					// result is the hero's item followed by itemToCheck.
					if (item.Value != Core.Str.EMPTY && displayedTier == item.Key)
					{
						List<GSItem> toReturn = new List<GSItem>();
						toReturn.Add( ItemDB.GetItem(GSCharacter.ByID(item.Value).itemID) );
						toReturn.Add( itemToCheck );
						return toReturn;
					}
				}
			}
		}
		return new List<GSItem>() { itemToCheck };
	}

	public void Button_ShowNextUp()
	{
		displayedTier++;
		ShowTournamentRewards(displayedTier);
	}

	public void Button_ShowNextDown()
	{
		displayedTier--;
		ShowTournamentRewards(displayedTier);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// A null brawl goes to HandleNullBrawlResponse, whose callback closes the enclosing
		// menu_Pvp if there is one.
		BrawlManager.Instance.GetBrawl(brawl =>
		{
			if (brawl != null)
			{
				ShowTournamentRewards(brawl == null ? 1 : brawl.tier);
			}
			else
			{
				BrawlManager.Instance.HandleNullBrawlResponse(() =>
					{
						var menu_Pvp = GetComponentInParent<menu_Pvp>();
						if (menu_Pvp != null)
						{
							menu_Pvp.CloseMenu();
						}
					});
			}
		});
	}


	protected override void OnDisable()
	{
		base.OnDisable();
		// Models are destroyed here, but unloading by class ID happens only in OnMenuClose.
		listRewards.Clear();

		foreach (Transform transform in VillageManager.Instance.m_HeroModelAnchor)
			GameObject.Destroy(transform.gameObject);

		foreach (Transform transform in VillageManager.Instance.m_HeroModelAnchorRight)
			GameObject.Destroy(transform.gameObject);
	}

	public void HideMenu()
	{
		gameObject.SetActive(false);
	}

	public override void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(active: false);
		}
	}

	public override void OnMenuClose()
	{
		MenuModelLoader.Unload3DModel(displayedClassID);
	}
}
