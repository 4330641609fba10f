/*
 * Shows the rewards of a leaderboard event for either the guild or the personal ranking,
 * highlighting the tier that holds the player's rank. Callers set the ranks and the type through
 * SetCurrentRanks and SetRewardType, then Setup stores the event and builds the view.
 * Button_SwitchRewardType flips the type and rebuilds the view. The reward of the lowest-starting
 * tier is shown as a 3D character model or a pet model on shared village anchors, which OnDisable
 * and each rebuild clear.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DB;

public partial class subMenu_EventRewards : GameMenu, IGameMenu
{
    /// <summary>
    /// Incremented on each rebuild and captured by each model load, so a late callback can tell
    /// whether it still belongs to the current view.
    /// </summary>
    private int m_ModelRequestID;

    protected override void OnDisable()
    {
        // Empties the list and destroys any model under the shared village anchors, so nothing
        // lingers after the menu closes.
        m_ListRewards.Clear();
        foreach (Transform c in VillageManager.Instance.m_HeroModelAnchor.transform)
        {
            UnityEngine.Object.Destroy(c.gameObject);
        }

        foreach (Transform c in VillageManager.Instance.m_HeroModelAnchorRight.transform)
        {
            UnityEngine.Object.Destroy(c.gameObject);
        }

        base.OnDisable();
    }

    public void Setup(ISchedulable eventData)
    {
        gameObject.SetActive(true);
        m_EventData = eventData;

        ShowEventRewards();
    }

    private void ShowEventRewards()
    {
        gameObject.SetActive(true);
        m_ModelRequestID++;

        // The stars are listed in order, so the index decides which stars light for a given
        // rarity.
        m_Stars = new List<GameObject>()
        {
            m_Star1, m_Star2, m_Star3, m_Star4, m_Star5
        };

        m_ListRewards.Clear();

        LeaderboardEvent eventData = (LeaderboardEvent)m_EventData;

        if (eventData != null)
        {
            // If either ranking is hidden there is nothing to switch to, so both arrows are
            // hidden.
            if (eventData.hideGuild == 1 || eventData.hidePersonal == 1)
            {
                m_ButtonArrowDown.gameObject.SetActive(false);
                m_ButtonArrowUp.gameObject.SetActive(false);
            }
        }
        else
        {
            // Reached only when the stored event is null; the arrows are then left clickable.
            m_ButtonArrowDown.interactable = true;
            m_ButtonArrowUp.interactable = true;
        }

        if (m_DisplayedType == TournamentType.guild)
        {
            LocUtil.LocalizeAndAssignText(m_TextTourneyName, Localize.TermModification.ToUpper, "TXT_SCRIPTS_Rewards_GuildRewards");
            LocUtil.LocalizeAndAssignText(m_TextTrophyRange, "TXT_SCRIPTS_Rewards_GuildRank", m_GuildRank.ToString());
        }
        else if (m_DisplayedType == TournamentType.personal)
        {
            LocUtil.LocalizeAndAssignText(m_TextTourneyName, Localize.TermModification.ToUpper, "TXT_SCRIPTS_Rewards_PersonalRewards");
            LocUtil.LocalizeAndAssignText(m_TextTrophyRange, "TXT_SCRIPTS_Rewards_YourRank", m_PersonalRank.ToString());
        }

        bool shouldHighlightRank = false;

        if (eventData != null)
        {
            // Only rewards whose type string equals the enum name of m_DisplayedType are listed,
            // in their list order.
            foreach (GSLeaderboardEventReward reward in eventData.rewards.Where(x => x.type == m_DisplayedType.ToString()))
            {
                bool shouldHighlight = false;
                if (m_DisplayedType == TournamentType.guild)
                {
                    // Both ends are inclusive: rank 5 highlights a 4–10 tier and also a 5–5 tier.
                    shouldHighlight = m_GuildRank >= reward.startRank && m_GuildRank <= reward.endRank;
                }
                else
                {
                    shouldHighlight = m_PersonalRank >= reward.startRank && m_PersonalRank <= reward.endRank;
                }

                GameObject go = Instantiate(m_RewardListItemPrefab);
                var newItem = go.GetComponent<listItem_EventRewards>();
                newItem.Setup(reward.startRank, reward.endRank, reward, shouldHighlight, shouldHighlightRank);
                m_ListRewards.AddItem(newItem.transform as RectTransform);

                // Alternates per row, starting at false, so rows one, two and three receive false,
                // true and false.
                shouldHighlightRank = !shouldHighlightRank;
            }
        }

        // The anchor is parented to the rewards box without keeping its world position, then moved
        // back under the hero anchor's parent keeping it. This places its x relative to the
        // rewards box, and the saved y and z are restored afterwards, so only x follows the box.
        Vector3 heroPos = VillageManager.Instance.m_HeroModelAnchorRight.transform.position;
        VillageManager.Instance.m_HeroModelAnchorRight.transform.SetParent(m_RewardsBox.transform, false);
        VillageManager.Instance.m_HeroModelAnchorRight.transform.SetParent(VillageManager.Instance.m_HeroModelAnchor.parent.transform, true);
        VillageManager.Instance.m_HeroModelAnchorRight.localScale = Vector3.one;
        heroPos.x = VillageManager.Instance.m_HeroModelAnchorRight.transform.position.x;
        VillageManager.Instance.m_HeroModelAnchorRight.transform.position = heroPos;
        
        if (eventData != null)
        {
            // Uses the same filter as the list above, collected again to pick the tier shown as
            // the headline reward.
            List<GSLeaderboardEventReward> typeRewards = eventData.rewards.FindAll(x => x.type == m_DisplayedType.ToString());

            GSLeaderboardEventReward bestReward = null;
            if (typeRewards.Count > 0)
            {
                // Keeps the tier with the lowest startRank, and on a tie the later one wins. With
                // start ranks 11, 1 and 4, the tier starting at 1 is chosen.
                bestReward = typeRewards.Aggregate((x, y) => x.startRank >= y.startRank ? y : x);
            }

            // The pet panel and the generic image start hidden; the branches below turn on
            // whichever one applies.
            m_PetInfoContainer.SetActive(false);
            m_RewardImage.gameObject.SetActive(false);

            // With no tier of this type, the view falls back to the generic rewards label and
            // returns before any model is loaded.
            if (bestReward == null)
            {
                m_RewardImage.gameObject.SetActive(true);
                m_CharacterName.text = LocUtil.Localize("TXT_UI_Generic_Rewards");
                m_CharacterRarity.text = string.Empty;
                m_RarityGem.gameObject.SetActive(false);
                return;
            }

            // Walks the flattened items of the chosen reward. Category 3 breaks out of the loop
            // and category 12 does not, so a later item can still overwrite the labels. Any other
            // category writes the generic rewards label.
            foreach (CraftingDB.QuantityChanceItem qci in CraftingDB.FlattenItemQC(bestReward.itemID))
            {
                GSItem item = qci.item;
                if (item.category == 3)
                {
                    // The class ID is the val1 of the item's first attribute.
                    int classID = DB.ItemDB.GetItemAttributes(item.ID)[0].val1;
                    var character = GSCharacter.ByClassID(classID);
                    if (character != null)
                    {
                        Vector3 pos = new Vector3(0.0f, 0.8f, 0.0f);
                        float scale = 0.8f;

                        m_CharacterName.text = string.Format("{0} {1}", character.localizedDisplayName.ToUpper(), character.localizedName.ToUpper());
                        m_CharacterRarity.text = character.localizedRarityName.ToUpper();
                        m_CharacterRarity.color = ColorConstants.RarityColor(character.rarity);
                        // Rarity 3 gives the sprite name Gem_Big_03.
                        m_RarityGem.SetSprite(string.Format("Gem_Big_0{0}", character.rarity));
                        m_RarityGem.gameObject.SetActive(true);

                        if (m_RarityBanner != null)
                        {
                            m_RarityBanner.Initialize(character);
                        }

                        for (int i = 0; i < m_Stars.Count; i++)
                        {
                            // Rarity 3 lights the first three of the five stars.
                            m_Stars[i].SetActive(i < character.rarity);
                        }

                        foreach (Transform c in VillageManager.Instance.m_HeroModelAnchor.transform)
                        {
                            UnityEngine.Object.Destroy(c.gameObject);
                        }

                        foreach (Transform c in VillageManager.Instance.m_HeroModelAnchorRight.transform)
                        {
                            UnityEngine.Object.Destroy(c.gameObject);
                        }

                        m_DisplayedClassID = classID;
                        // Captured along with classID so the callback can compare them with the
                        // fields as they stand when the load finishes.
                        int requestID = m_ModelRequestID;
                        MenuModelLoader.Load3DModel(classID, VillageManager.Instance.m_HeroModelAnchorRight.transform, pos,
                            Quaternion.Euler(0f, -30f, 0f), baseScale: scale, characterCamera: GetComponentInParent<Canvas>().worldCamera, callingGameObject: gameObject,
                            completeCallback: go =>
                            {
                                // The gameObject check uses Unity's overloaded null comparison, so
                                // a menu destroyed before the load finishes is skipped.
                                if (go != null && gameObject != null)
                                {
                                    go.name = "PVPTourny hero";
                                    // Loads are asynchronous; a model from any request other than
                                    // the latest is destroyed, so only the newest
                                    // hero stays on screen.
                                    if (classID != m_DisplayedClassID || requestID != m_ModelRequestID)
                                    {
                                        UnityEngine.Object.Destroy(go);
                                    }
                                    else
                                    {
                                        MenuModelLoader.ClampHeight(go, scale, 5f);
                                    }
                                }
                            });
                    }
                    break;
                }
                else if (item.category == 12)
                {
                    foreach (Transform c in VillageManager.Instance.m_HeroModelAnchor.transform)
                    {
                        UnityEngine.Object.Destroy(c.gameObject);
                    }

                    foreach (Transform c in VillageManager.Instance.m_HeroModelAnchorRight.transform)
                    {
                        UnityEngine.Object.Destroy(c.gameObject);
                    }

                    GSPet pet = GSPet.ByItemID(item.ID);
                    if (pet != null)
                    {
                        m_PetInfoContainer.SetActive(true);
                        m_CharacterName.text = pet.localizedName.ToUpper();
                        m_CharacterRarity.text = pet.localizedRarity.ToUpper();
                        m_CharacterRarity.color = pet.rarityColor;
                        // The pet's rarity is a name, converted to its number for the same gem
                        // sprite pattern.
                        m_RarityGem.SetSprite(string.Format("Gem_Big_0{0}", GSCharacter.rarityNumberForName(pet.rarity)));
                        m_RarityGem.gameObject.SetActive(true);

                        m_PetImage.SetSprite(pet.image);
                        m_PetImage.gameObject.SetActive(true);

                        GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(pet.prefab);

                        // Destroys the previous pet model before the new one is instantiated.
                        foreach (Transform t in m_PetAnimationParent)
                        {
                            UnityEngine.Object.Destroy(t.gameObject);
                        }

                        GameObject petModel = UnityEngine.Object.Instantiate(prefab);
                        petModel.transform.SetParent(m_PetAnimationParent);
                        petModel.transform.localScale = Vector3.one;
                        // Only the y offset comes from pet data; scale and rotation are reset to
                        // defaults.
                        petModel.transform.localPosition = new Vector3(0, pet.prefabYOffset, 0);
                        petModel.transform.rotation = Quaternion.identity;
                        // The 2D image turned on above is switched off again once the model is
                        // placed, so only the model stays visible.
                        m_PetImage.gameObject.SetActive(false);
                    }
                }
                else
                {
                    m_RewardImage.gameObject.SetActive(true);
                    m_CharacterName.text = LocUtil.Localize("TXT_UI_Generic_Rewards");
                    m_CharacterRarity.text = string.Empty;
                    m_RarityGem.gameObject.SetActive(false);
                }
            }
        }
    }

    public void SetCurrentRanks(int guildRank, int personalRank)
    {
        // Read on the next rebuild, so these must be set before Setup for the highlight to match.
        m_GuildRank = guildRank;
        m_PersonalRank = personalRank;
    }

    public void Button_SwitchRewardType()
    {
        // Any type other than guild becomes guild, so the button alternates between the two.
        if (m_DisplayedType == TournamentType.guild)
        {
            m_DisplayedType = TournamentType.personal;
        }
        else
        {
            m_DisplayedType = TournamentType.guild;
        }

        ShowEventRewards();
    }

    public void SetRewardType(TournamentType type)
    {
        // Only stores the type; the view changes on the next Setup or switch.
        m_DisplayedType = type;
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            // Passes false for every flag, along with the defaulted readout category.
            VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
        }
    }
}
