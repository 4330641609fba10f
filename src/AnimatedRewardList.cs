/*
 * Builds and animates the reward tiles for a battle-over screen, all parented under
 * m_ItemRewardArea. Initialize is called first: it creates an XP tile, gem tiles (item category
 * 11), other item tiles, pet tiles and currency tiles in that order, counting every reward but
 * creating only the first MAX_ITEM_REWARDS. It then zeroes the alpha of each child that has a
 * UITintable. The RewardListItemAnimate coroutine relies on the lists Initialize fills: it
 * animates the gem tiles as one batch, then the remaining children one by one. OnDestroy destroys
 * the tiles kept in the three tracking lists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class instantiates all the rewards that will be shown in this instance of Battle Over GUI.
/// </summary>
public partial class AnimatedRewardList : MonoBehaviour
{
    /// <summary>
    /// Cap on tiles created; every reward still increments the count. Example: XP, 3 gems and 4
    /// other items give a count of 8, so tiles exist for XP, the 3 gems and the first 2 other
    /// items.
    /// </summary>
    public static int MAX_ITEM_REWARDS = 6;
    public static float XP_SEQUENCE_START_DELAY = 0.2f;

    /// <summary>
    /// Linear scan of m_RewardItems that returns the first tile whose item ID matches, or null.
    /// Entries with a null Item are skipped, as are tiles kept only in other lists or in none.
    /// </summary>
    public Transform GetRewardTransform(int itemID)
    {
        for (int i = 0; i < m_RewardItems.Count; ++i )
        {
            if (m_RewardItems[i].Item != null && m_RewardItems[i].Item.ID == itemID)
            {
                return m_RewardItems[i].transform;
            }
        }
        return null;
    }


    /// <summary>
    /// Instantiates and formats the listItems to display the rewards, also sets the target amount for the player's XP.
    /// </summary>
    public int Initialize(ServerObjects.ServerObj_Response respObj, int playerXPTarget)
    {
        // Counts rewards beyond the cap too, so the return value can exceed the number of tiles
        // created.
        int rewardCount = 0;

        // create player xp item
        if (playerXPTarget > 0)
        {
            rewardCount++;

            GSItem dummyItem = new GSItem();
            dummyItem.category = 19;

            // The XP tile is built from a sprite name, with playerXPTarget as its amount.
            m_XPItemRef = listItem_GenericItem.InstantiateWithSprite(
                                "UI_Ico_XP_Icon",
                                true,
                                false,
                                playerXPTarget);
            m_XPItemRef.GetComponent<TooltipButton>().SetCustomTooltip(GSStaticData<GSTooltip>.ByID("ListItem_PlayerXP"));


            // Tracking it here lets OnDestroy destroy it and GetRewardTransform scan it.
            m_RewardItems.Add(m_XPItemRef);
            m_XPItemRef.transform.SetParent(m_ItemRewardArea, false);
        }

        if (BattleOverData.itemsGained != null)
        {
            // first create any Gem types
            foreach (int itemID in BattleOverData.itemsGained.Keys)
            {
                GSItem itemObj = DB.ItemDB.GetItem(itemID);
                // The dictionary keys are walked twice so that gem tiles become the first item
                // siblings, which sets both layout and animation order.
                if (itemObj != null && itemObj.category == 11)
                {
                    rewardCount++;
                    if (rewardCount > MAX_ITEM_REWARDS)
                    {
                        // continue rather than break, so the remaining rewards are still counted
                        // for the return value and the error log.
                        continue;
                    }

                    // Create gems
                    listItem_HeroPiece hero_piece_item = listItem_HeroPiece.Instantiate(
                        GSCharacter.ByTokenID(itemObj.ID),
                        BattleOverData.itemsGained[itemID],
                        true, 
						false);

                    m_RewardHeroPieces.Add(hero_piece_item);
                    // The RectTransform is kept so RewardListItemAnimate can animate gems as a
                    // batch and then skip them in its per-child loop.
                    m_HeroPieceRewardsItems.Add(hero_piece_item.GetComponent<RectTransform>());

                    hero_piece_item.transform.SetParent(m_ItemRewardArea, false);
                }
            }

            // Now create other types of items
            foreach (int itemID in BattleOverData.itemsGained.Keys)
            {
                GSItem itemObj = DB.ItemDB.GetItem(itemID);
                // Keys whose GetItem result is null are neither counted nor shown in either pass.
                if (itemObj != null && itemObj.category != 11)
                {
                    rewardCount++;
                    if (rewardCount > MAX_ITEM_REWARDS)
                    {
                        continue;
                    }

                    // Create items
                    listItem_GenericItem genericItem = listItem_GenericItem.InstantiateAsItem(
                                itemID,
                                BattleOverData.itemsGained[itemID],
                                true,
								false,
								BattleOverData.GetBonusItemAmount(itemID));

                    m_RewardItems.Add(genericItem);
                    genericItem.transform.SetParent(m_ItemRewardArea, false);
                }
            }
        }

        // now create pets
        if (BattleOverData.petsAdded != null)
        {
            foreach (Pet petObj in BattleOverData.petsAdded)
            {
                rewardCount++;
                if (rewardCount > MAX_ITEM_REWARDS)
                {
                    continue;
                }

                //Create pets
                listItem_GenericItem genericItem = listItem_GenericItem.InstantiateAsPet(
                            petObj,
                            false);

                genericItem.transform.SetParent(m_ItemRewardArea, false);
                m_RewardPets.Add(genericItem);
            }
        }

        // now create Currency
        if (BattleOverData.currencyGained != null)
        {
            for (int i = 0; i < BattleOverData.currencyGained.Length; ++i)
            {
                rewardCount++;
                if (rewardCount > MAX_ITEM_REWARDS)
                {
                    continue;
                }

                int currency_type = BattleOverData.currencyGained[i].currencyType;

                listItem_GenericItem genericItem =
                    listItem_GenericItem.InstantiateAsCurrency(
                        currency_type,
                        BattleOverData.currencyGained[i].amount,
						bonusAmount: BattleOverData.GetBonusCurrencyAmount(currency_type));

                // Currency tiles go into no tracking list, so only loops over m_ItemRewardArea's
                // children reach them.
                genericItem.transform.SetParent(m_ItemRewardArea, false);
            }
        }

        if (rewardCount > MAX_ITEM_REWARDS)
        {
            // Logged once, after all tiles within the cap have been created.
            Debug.LogError(string.Format("RewardsSequencePVE.Setup: Trying to display {0} item rewards, max is {1}", rewardCount, MAX_ITEM_REWARDS));
        }

        // hide all reward items before animating
        foreach(Transform childTransform in m_ItemRewardArea)
        {
            // Children without a UITintable keep their current alpha.
            UITintable tintable = childTransform.GetComponent<UITintable>();
            if (tintable == null)
            {
                continue;
            }
            tintable.SetAlpha(0.0f);
        }
        return rewardCount;
    }


    /// <summary>
    /// Note tiles are appended as later children and are tracked in m_RewardItems, so OnDestroy
    /// also destroys them.
    /// </summary>
    public void AddInvasionNote(GSInvasionEventNotes note, InvasionEvent invasion)
    {
        listItem_NoteItem genericItem = listItem_NoteItem.Instantiate(note, invasion);
        m_RewardItems.Add(genericItem);
        genericItem.transform.SetParent(m_ItemRewardArea, false);
    }


    /// <summary>
    /// Animates every reward to their initial position.
    /// </summary>
    public IEnumerator RewardListItemAnimate()
    {
        // All gem tiles start animating together, with a single sound and no wait between them.
        if (m_HeroPieceRewardsItems != null && m_HeroPieceRewardsItems.Count > 0)
        {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_reward_zoomin");
            // repeat for all other children
            for (int i = 0; i < m_HeroPieceRewardsItems.Count; ++i)
            {
                listItem_HeroPiece.Animate(m_HeroPieceRewardsItems[i], m_AnimationCurve);
            }
        }

        // This wait runs even when there are no gem tiles; skipping the sequence shortens it to
        // 0.01 seconds.
        if (!m_SkipRewardSequence)
        {
            yield return new WaitForSeconds(listItem_HeroPiece.ANIMATION_WAIT_TIME);
        }
        else
        {
            yield return new WaitForSeconds(0.01f);
        }


        // Children are visited in sibling order. The wait below also runs for each skipped gem
        // child: 2 gems and 3 items give one batch wait plus 5 per-child waits.
        foreach (Transform childTransform in m_ItemRewardArea)
        {
            // skip hero pieces, they are handled by the block above
            if(!m_HeroPieceRewardsItems.Contains(childTransform.GetComponent<RectTransform>()))
            { 
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_reward_zoomin");
                // repeat for all other children
                listItem_GenericItem.Animate(childTransform, m_AnimationCurve);
            }
            if (!m_SkipRewardSequence)
            {
                yield return new WaitForSeconds(listItem_GenericItem.ANIMATION_WAIT_TIME);
            }
            else
            {
                yield return new WaitForSeconds(0.01f);
            }
        }

        // Adds one final frame before the coroutine ends.
        yield return null;
    }


    #region Private
    /// <summary>
    /// Null checks guard entries whose objects are already gone, since Unity compares destroyed
    /// objects as null. Each list is cleared after its pass.
    /// </summary>
    void OnDestroy()
    {
        // Destroy HeroPiece rewards
        foreach (listItem_HeroPiece item in m_RewardHeroPieces)
        {
            if (item != null)
            {
                GameObject.Destroy(item.gameObject);
            }
        }
        m_RewardHeroPieces.Clear();

        // Destroy Item rewards
        foreach (listItem_GenericItem item in m_RewardItems)
        {
            if (item != null)
            {
                GameObject.Destroy(item.gameObject);
            }
        }
        m_RewardItems.Clear();

        // Destroy Pet rewards
        foreach (listItem_GenericItem item in m_RewardPets)
        {
            if (item != null)
            {
                GameObject.Destroy(item.gameObject);
            }
        }
        m_RewardPets.Clear();
    }
    #endregion
}
