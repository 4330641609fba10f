/*
 * Shows the current user's guild gifts as a list of pooled rows, and merges gifts that don't show
 * their giver into one row with a counter. Init rebuilds the list from the user's stored gifts. It
 * reuses hidden rows before it creates new ones from the prefab, and it clears the guild-gift
 * alert. CloseMenu raises that alert again if gifts remain. Rows call GiftRedeemed with this menu,
 * which hides the row, updates the visible-row count and removes the gift from the user.
 */
using System.Collections.Generic;
using UnityEngine;
using lanterio;
using System.Linq;
using Core;
using System;
using ServerObjects;

public partial class menu_GuildGifts : GameMenu, IGameMenu
{
    public menu_GuildGifts()
    {
        // Rows created here are kept for reuse across Init calls; stackedEntries maps a gift id to
        // the index of the row that carries its counter.
        m_Entrys = new List<listItem_GuildGifts>();
        stackedEntries = new Dictionary<string, int>();
    }

    public void Init()
    {        
        AlertManager.Unnotify(NotificationSystem.NotificationType.GuildGifts, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);

        // index points at the next pooled row to reuse; -1 means the pool was empty, so every row
        // comes from the prefab and the stack index falls back to m_Entrys.Count.
        int index = -1;
        stackedEntries.Clear();
        activeObjects = 0;
        foreach (listItem_GuildGifts entry in m_Entrys)
            entry.gameObject.SetActive(false);

        if (m_Entrys.Count > 0)
            index = 0;

        foreach (GuildGift giftStored in BlitzHelper.currentUser.GuildGifts)
        {
            //just grab the one gift, the player cost and giver will be the same for all
            GSGuildGifts addGift = GSGuildGifts.ByNameId(giftStored.giftId);
            // A gift whose id has no definition is skipped and gets no row.
            if (addGift == null)
                continue;

            //check if the gift is supposed to stack
            if (!addGift.show_giver)
            {
                //if the gift stacks increment the stack counter
                if(stackedEntries.ContainsKey(giftStored.giftId))
                {
                    // Example: with a pool of three rows and stored gifts A, A, B where A stacks,
                    // A takes row 0, the second A bumps row 0's counter, B takes row 1, row 2
                    // stays hidden and activeObjects ends at 2.
                    m_Entrys[stackedEntries[giftStored.giftId]].IncrementCounter();
                    continue;
                }
                else
                {
                    // The recorded index is the row this gift is about to fill: the next pooled
                    // row, or the position that Add will give a new row.
                    stackedEntries.Add(giftStored.giftId, index >= 0 ? index : m_Entrys.Count);
                }
            }

            //First check if we can use one of the items already created.
            if (m_Entrys.Count > index && index >= 0)
            {
                m_Entrys[index].Init(giftStored, this, addGift);
                m_Entrys[index].gameObject.SetActive(true);
                index++;
                activeObjects++;
                continue;
            }

            GameObject tempEntry = Instantiate(m_GiftPrefab);
            tempEntry.transform.SetParent(m_Container.transform);
            tempEntry.transform.localPosition = Vector3.zero;
            tempEntry.transform.localScale = Vector3.one;

            listItem_GuildGifts itemComponent = tempEntry.GetComponent<listItem_GuildGifts>();
            itemComponent.Init(giftStored, this, addGift);
            m_Entrys.Add(itemComponent);
            // Once the pool runs out, index keeps pace with m_Entrys.Count, so the reuse check
            // above stays false for the remaining gifts.
            if (index >= 0)
                index++;
            activeObjects++;
        }

        // activeObjects is reset at the start of Init, so this check counts only the entries shown now.
        m_NoGifts.SetActive(activeObjects <= 0);
    }

    public override void CloseMenu()        
    {        
        // Raises the alert that Init cleared again, with the number of gifts still available, so
        // the notification stays when the menu closes with gifts left.
        int count = BlitzHelper.currentUser.AvailableGuildGiftsCount();
        if (count > 0)
        {            
            AlertManager.Notify(NotificationSystem.NotificationType.GuildGifts, count, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);        
        }
        base.CloseMenu();    
    }

    public void GiftRedeemed(listItem_GuildGifts redeemer, bool all)
    {
        redeemer.gameObject.SetActive(false);
        // A stacked row counts as one visible object, so hiding it lowers activeObjects by one
        // whatever its counter shows.
        activeObjects--;

        m_NoGifts.SetActive(activeObjects <= 0);
        BlitzHelper.currentUser.RemoveGift(redeemer.Gift);

        if (all)
        {            
            // With all set, every other gift sharing this gift id is removed as well, after the
            // single gift removed above.
            BlitzHelper.currentUser.RemoveGifts(redeemer.GiftID);
        }
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null) VillageManager.Instance.SetTopVisible(true
            , false
            , true
            , false
            , false
            , false
            , false
            , false
            , false
            , false
            , ReadoutEvent.ReadoutCategory.defaulted
            , false
            , false
            , false);
    }  
}
