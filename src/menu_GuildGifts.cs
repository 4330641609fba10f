/*
 * Fills a scrollable list with the current user's guild gifts, reusing row objects from earlier
 * openings and creating new ones from the prefab only when the pool runs out. Gifts whose
 * definition hides the giver are merged into one row per gift id with a counter, while other gifts
 * each get their own row. Rows call back into GiftRedeemed, which hides the row and removes the
 * gift from the user. The action alert cleared on Init is raised again on close while gifts
 * remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class menu_GuildGifts : GameMenu, IGameMenu
{
    [SerializeField]
    private GameObject m_GiftPrefab;

    [SerializeField]
    private GameObject m_Container;

    [SerializeField]
    private GameObject m_NoGifts;

    /// <summary>
    /// Pool of rows kept across Init calls; Init hides them all and then reactivates as many as it
    /// needs.
    /// </summary>
    private List<listItem_GuildGifts> m_Entrys = new List<listItem_GuildGifts>();

    /// <summary>
    /// Number of visible rows; a merged duplicate gift adds nothing, so this can be lower than the
    /// gift count.
    /// </summary>
    private int activeObjects;

    /// <summary>
    /// Gift id to row index in m_Entrys, filled only for gifts whose definition has show_giver
    /// false.
    /// </summary>
    private Dictionary<string, int> stackedEntries = new Dictionary<string, int>();

    public void Init()
    {
        AlertManager.Unnotify(19, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
        // Stays -1 when the pool is empty, so every gift takes the instantiate branch; otherwise
        // it is the next pool slot to reuse.
        int count = -1;
        this.stackedEntries.Clear();
        this.activeObjects = 0;
        foreach (listItem_GuildGifts entry in this.m_Entrys)
        {
            entry.gameObject.SetActive(false);
        }
        if (this.m_Entrys.Count > 0)
        {
            count = 0;
        }
        foreach (ServerObjects.GuildGift gift in BlitzHelper.currentUser.GuildGifts)
        {
            GSGuildGifts giftData = GSGuildGifts.ByNameId(gift.giftId);
            if (giftData == null)
            {
                continue;
            }
            if (!giftData.show_giver)
            {
                if (this.stackedEntries.ContainsKey(gift.giftId))
                {
                    this.m_Entrys[this.stackedEntries[gift.giftId]].IncrementCounter();
                    continue;
                }
                // With a pool of 2 and gifts A, A, B, where A hides its giver: A maps to row 0,
                // the second A only raises row 0's counter, and B reuses row 1. Past the pool,
                // m_Entrys.Count is the index the new row gets when it is added.
                this.stackedEntries.Add(gift.giftId, (this.m_Entrys.Count > count && count >= 0) ? count : this.m_Entrys.Count);
            }
            if (this.m_Entrys.Count > count && count >= 0)
            {
                this.m_Entrys[count].Init(gift, this, giftData);
                this.m_Entrys[count].gameObject.SetActive(true);
                count++;
                this.activeObjects++;
            }
            else
            {
                GameObject giftObject = UnityEngine.Object.Instantiate<GameObject>(this.m_GiftPrefab);
                giftObject.transform.SetParent(this.m_Container.transform);
                giftObject.transform.localPosition = Vector3.zero;
                giftObject.transform.localScale = Vector3.one;
                listItem_GuildGifts giftItem = giftObject.GetComponent<listItem_GuildGifts>();
                giftItem.Init(gift, this, giftData);
                this.m_Entrys.Add(giftItem);
                // Keeping count in step with m_Entrys.Count keeps later reuse checks failing, so
                // creation continues.
                if (count >= 0)
                {
                    count++;
                }
                this.activeObjects++;
            }
        }
        this.m_NoGifts.SetActive(this.activeObjects <= 0);
    }

    public override void CloseMenu()
    {
        // Raises the same alert id that Init cleared, with the remaining count.
        int giftCount = BlitzHelper.currentUser.AvailableGuildGiftsCount();
        if (giftCount > 0)
        {
            AlertManager.Notify(19, giftCount, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
        }
        base.CloseMenu();
    }

    public void GiftRedeemed(listItem_GuildGifts redeemer, bool all)
    {
        redeemer.gameObject.SetActive(false);
        this.activeObjects--;
        this.m_NoGifts.SetActive(this.activeObjects <= 0);
        // The hidden row is not returned to the stack map until the next Init rebuilds it.
        BlitzHelper.currentUser.RemoveGift(redeemer.Gift);
        if (all)
        {
            BlitzHelper.currentUser.RemoveGifts(redeemer.GiftID);
        }
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
        }
    }
}
