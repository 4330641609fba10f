/*
 * Builds the PvP tournament rewards screen for one tier: the league header and trophy range, one
 * list row per rank bracket, and a 3D preview of the hero offered by the best bracket. OnEnable
 * fetches the current brawl and opens on its tier, and the arrow buttons step displayedTier and
 * rebuild the whole screen. displayedTier is shared state, because GetRewardList reaches
 * AddHeroReward, which reads it. displayedClassID records which model is loaded so it can be
 * unloaded before the next one loads or when the menu closes. OnDisable clears the list and
 * destroys the models under both anchors.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine.UI;


public partial class subMenu_PvpTournamentRewards : SubMenu
{
	private void ShowTournamentRewards( int tournyTier )
	{
        stars = new List<GameObject>{ star1, star2, star3, star4, star5 };
		// Set before any GetRewardList call, because AddHeroReward matches the hero reward against
		// displayedTier.
		displayedTier = tournyTier;
		listRewards.Clear();

		// The down arrow is disabled at tier 1; the up arrow is enabled only while PvpDB has an
		// entry for the next tier.
		buttArrowDown.interactable = (displayedTier > 1);
		buttArrowUp.interactable = ( DB.PvpDB.GetPVPTier( displayedTier + 1 ) != null );

		List<GSTournamentWeekReward> rewards = GSTournamentWeekReward.GetTournamentRewards(tournyTier);
		DB.PvpDB.pvpTier pvpTier = DB.PvpDB.GetPVPTier(tournyTier);

        m_LeagueHeader.SetSprite(DB.PvpDB.GetLeagueAccountBanner(tournyTier), false);
		if( pvpTier != null ) {
            LocUtil.LocalizeAndAssignText(txtTournyName, Localize.TermModification.ToUpper, "TXT_SCRIPTS_League_TierLeague", pvpTier.localizedName);

			// A tier with ID 7 shows only its minimum, such as "3000+"; every other tier shows
			// "min - max".
			if( pvpTier.ID == 7 ) {
				txtTrophyRange.text = pvpTier.minTrophy + "+";
			} else {
				txtTrophyRange.text = pvpTier.minTrophy + " - " + pvpTier.maxTrophy;
			}
		}

		// Rows alternate starting from false, so rows 1, 3, 5 get false and rows 2, 4 get true.
		bool isOdd = false;
		foreach(GSTournamentWeekReward reward in rewards)
		{
			bool use1stRow = false;
			DB.PvpDB.pvpTournyRewardItem[] rewardList = GetRewardList(reward);

			GameObject listItem = GameObject.Instantiate(m_TourneyWeekRewardItemPrefab);
			listItem_PvpTournyWeekReward item = listItem.GetComponent<listItem_PvpTournyWeekReward>();

			item.Setup(reward.rankMin, reward.rankMax, rewardList, use1stRow, isOdd, displayedTier);

			listRewards.AddItem(listItem.transform as RectTransform);

			isOdd = !isOdd;
		}

		// The anchor keeps its original world y and z and takes only the x it gets from being
		// placed under the rewards box and then moved back, so the hero lines up horizontally with
		// that box.
		Vector3 localPos = VillageManager.Instance.m_HeroModelAnchorRight.transform.position;
		VillageManager.Instance.m_HeroModelAnchorRight.transform.SetParent (m_RewardsBox.transform,false);
		VillageManager.Instance.m_HeroModelAnchorRight.transform.SetParent (VillageManager.Instance.m_HeroModelAnchor.parent.transform,true);
		VillageManager.Instance.m_HeroModelAnchorRight.localScale = Vector3.one;
		Vector3 tempPos = VillageManager.Instance.m_HeroModelAnchorRight.transform.position;
		localPos.x = tempPos.x;
		VillageManager.Instance.m_HeroModelAnchorRight.transform.position = localPos;

		// Get the highest reward list available.
		GSTournamentWeekReward highestReward = rewards.Aggregate((x, y) => x.rankMin >= y.rankMin ? y : x);
		DB.PvpDB.pvpTournyRewardItem[] highestRewardList = GetRewardList(highestReward);

		// Get a GSItem associated with the reward id.
		List<GSItem> rewardItems = new List<GSItem>();
		// Slot 0 is null when a bracket has neither an item nor a hero reward, so null entries are
		// skipped.
		foreach(DB.PvpDB.pvpTournyRewardItem rewardItem in highestRewardList)
		{
			if( rewardItem != null ) 
				rewardItems.Add(DB.ItemDB.GetItem(rewardItem.itemID));
		}
		foreach( GSItem item in rewardItems )
		{
			// Only the first category 3 item is used; the loop breaks after it even if no
			// character matches its class ID, which comes from val1 of the item's first attribute.
			if(item != null && item.category == 3)
			{
				int heroClassID = DB.ItemDB.GetItemAttributes(item.ID)[0].val1;
				GSCharacter hero = GSCharacter.ByClassID(heroClassID);
				if(hero != null)
				{
					float scale = 0.8f;
					Vector3 position = new Vector3(0f, 0.8f, 0f);
					characterName.text = hero.localizedDisplayName.ToUpper() + " " + hero.localizedName.ToUpper();
					m_CharacterRarity.text = hero.localizedRarityName.ToUpper();
					m_CharacterRarity.color = ColorConstants.RarityColor(hero.rarity);
                    m_RarityGem.SetSprite("Gem_Big_0" + hero.rarity, false);
                    if (m_RarityBanner != null)
                    {
                        m_RarityBanner.Initialize(hero);
                    }
                    for (int i=0; i<stars.Count; i++) 
						{
						// With rarity 3, stars 1 to 3 are shown and stars 4 and 5 are hidden.
						stars [i].SetActive (i < hero.rarity);
					}
                    // cleanup existing 3d model
					foreach( Transform child in VillageManager.Instance.m_HeroModelAnchor.transform ) {
						Destroy(child.gameObject);
					}
					foreach( Transform child in VillageManager.Instance.m_HeroModelAnchorRight.transform ) {
						Destroy(child.gameObject);
					}

					// The previous class is unloaded before displayedClassID is replaced, so
					// switching tiers does not leave the old model loaded.
					MenuModelLoader.Unload3DModel(displayedClassID);
					displayedClassID = heroClassID;
					MenuModelLoader.Load3DModel(displayedClassID, VillageManager.Instance.m_HeroModelAnchorRight.transform, position, Quaternion.Euler(0, -30, 0), scale, GetComponentInParent<Canvas>().worldCamera, this.gameObject, go => {
						// The load completes through a callback, so the object may already be
						// gone; the model is only named and height-clamped when both still exist.
						if(go != null && this.gameObject != null)
						{
							go.name = "PVPTourny hero";
							MenuModelLoader.ClampHeight(go, scale, 5f);
						}
					}, true );
				}
				break;
			}
		}
        
        DB.StoryDB.DoTutorialStoryIfNotDone("PvP Rewards");
	}

    /// <summary>
    /// Returns s_RewardColumns slots. Slot 0 holds the bracket's item, or the tier's hero when the
    /// bracket is exactly rank 1 to 1 and has no itemID; otherwise it stays null. Slot 1 holds
    /// coins and slot 2 holds crowns, with quantities taken from the reward data.
    /// </summary>
    private DB.PvpDB.pvpTournyRewardItem[] GetRewardList(GSTournamentWeekReward rewardData)
    {
        DB.PvpDB.pvpTournyRewardItem[] rewardList = new DB.PvpDB.pvpTournyRewardItem[GSTournamentWeekReward.s_RewardColumns];
        DB.PvpDB.pvpTournyRewardItem item = new DB.PvpDB.pvpTournyRewardItem();

        if (rewardData.itemID > 0)
        {
            item.itemID = rewardData.itemID;
            item.quantity = 1;
            rewardList[0] = item;
        }
        // Add the top character reward, if needed.
        else if (rewardData.rankMax == 1 && rewardData.rankMin == 1)
        {
            GSItem character = this.AddHeroReward();

            if (character != null)
            {
                item.itemID = character.ID;
                item.quantity = 1;

                rewardList[0] = item;
            }
        }

        DB.PvpDB.pvpTournyRewardItem coinReward = new DB.PvpDB.pvpTournyRewardItem();
        GSItem coinItem = GSItem.GetCurrency(LocalUser.CurrencyEnum.coins, rewardData.coins);

        coinReward.itemID = coinItem.ID;
        coinReward.quantity = rewardData.coins;
        rewardList[1] = coinReward;

        DB.PvpDB.pvpTournyRewardItem crownReward = new DB.PvpDB.pvpTournyRewardItem();
        GSItem crownItem = GSItem.GetCurrency(LocalUser.CurrencyEnum.crowns, rewardData.crowns);

        crownReward.itemID = crownItem.ID;
        crownReward.quantity = rewardData.crowns;
        rewardList[2] = crownReward;

        return rewardList;
    }

    public GSItem AddHeroReward()
    {
        // Uses the cached brawl response without fetching a new one, so the result is null until a
        // brawl has been cached.
        var brawl = Singleton<BrawlManager>.Instance.GetBrawlCache();

        if (brawl != null && brawl.parentResponse != null && brawl.parentResponse.weekHeroRewardIDs != null)
        {
            foreach (KeyValuePair<int, string> data in brawl.parentResponse.weekHeroRewardIDs)
            {
                // Returns the item of the first non-empty hero ID whose key equals displayedTier.
                if (data.Value != Core.Str.EMPTY && displayedTier == data.Key)
                {
                    int id = GSStaticData<GSCharacter>.ByID(data.Value).itemID;
                    return DB.ItemDB.GetItem(id);
                }
            }
        }
        return null;
    }

    public void Button_ShowNextUp()
    {
        // No range check here; the arrow interactability set in ShowTournamentRewards keeps the
        // tier in range.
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

        // The tier comes from the fetched brawl. If the fetch yields nothing, the null-brawl
        // handler runs and then closes the parent PvP menu.
        Singleton<BrawlManager>.Instance.GetBrawl(brawl =>
        {
            if (brawl != null)
            {
                var tier = (brawl == null) ? 1 : brawl.tier;
                ShowTournamentRewards(tier);            
            }
            else
            {
                // The brawl can be null if the api call didn't work and the brawl is expired
                Singleton<BrawlManager>.Instance.HandleNullBrawlResponse(() =>
                {
                    var parentMenu = GetComponentInParent<menu_Pvp>();
                    if (parentMenu != null)
                        parentMenu.CloseMenu();
                });
            }
        }, null, false);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Destroys both anchors' children so no hero model stays in the village scene after the
        // screen is hidden.
        listRewards.Clear();

        foreach( Transform child in VillageManager.Instance.m_HeroModelAnchor.transform ) {
            Destroy(child.gameObject);
        }
		foreach( Transform child in VillageManager.Instance.m_HeroModelAnchorRight.transform ) {
			Destroy(child.gameObject);
		}
    }

	public void HideMenu()
	{
		this.gameObject.SetActive(false);
	}
        
    public override void ChangeTopConfig()
    {
        if( VillageManager.Instance != null ) {
            // Every top-bar flag is false, so the whole top bar is hidden while this screen is
            // shown.
            VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
        }
    }

	public override void OnMenuClose()
	{
		// Unloads the model of the last hero displayed.
		MenuModelLoader.Unload3DModel (displayedClassID);
	}
}
