/*
 * Builds and drives a grid of purchasable gacha cards for one tier of a tiered gacha event. Init
 * creates one card per box unit across every box of the tier, orders the cards with a seed taken
 * from the user and their completion count, and marks bought cards by matching grid positions
 * against the user's saved progress. ReInit later rebuilds or refreshes the same grid, reusing
 * existing cards. The other methods keep the cost readout current, open the resupply or
 * out-of-currency menus, toggle between the grid and a rewards view, and fade the scroll
 * gradients.
 */
using Core;
using Core.UI;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using ServerObjects;
using I2.Loc;
using System.Linq;

public partial class Menu_TieredGacha : GameMenu, IGameMenu
{
	
    public Menu_TieredGacha()
    {
        m_Entries = new List<listItem_Card>();
        m_Index = -1;
        m_BoxDatas = new List<GSGachaBox>();
        m_EventID = string.Empty;
    }

    /// <summary>
    /// Initialize the instance with the specified tierIndex.
    /// </summary>
    /// <param name="tierIndex">Tier index.</param>
    public void Init(int tierIndex)
    {
        //Setup index
        this.m_Index = tierIndex;
        // A null result leaves the menu inactive, because the early return skips the final
        // SetActive(true).
        this.m_BoxDatas = GSGachaBox.ByTierIndex(tierIndex);
        if (m_BoxDatas == null)
        {
            return;
        }
        // Element 0 supplies the event ID, texts, cost icon and tooltip for the whole tier, so all
        // boxes of a tier share one header and one cost item.
        this.m_EventID = m_BoxDatas[0].GetMasterEventID();

        //Setup texts
        this.m_Title.text = m_BoxDatas[0].GachaHeaderText.Localize();
        this.m_Desc.text = m_BoxDatas[0].BelowChestText.Localize();
        this.m_InfoButton.SetTooltip(m_BoxDatas[0].AboveButtonText);

        //Initialize the grid childs
        for (int i = 0; i < m_BoxDatas.Count; i++)
        {
            // BoxQuantity copies of each box are created, so a tier with boxes of quantity 3 and 2
            // gets five cards.
            for (int j = 0; j < m_BoxDatas[i].BoxQuantity(); j++)
            {
                GameObject cardObject = UnityEngine.Object.Instantiate(this.m_CardObject);
                cardObject.transform.SetParent(m_Container.transform);
                cardObject.transform.localScale = Vector3.one;
                cardObject.transform.localPosition = Vector3.zero;
                listItem_Card card = cardObject.GetComponent<listItem_Card>();

                card.Init(m_BoxDatas[i], this, m_EventID);

                m_Entries.Add(card);
            }
        }

        //Randomize (using user ID + current tier index as seed)
        int progress = BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey(m_EventID) ?
            BlitzHelper.currentUser.m_TieredGachaProgress[m_EventID].num_completed : 0;
        // Seeding with user ID plus completed count gives the same card order every time the menu
        // opens until the user completes another round. Example: ID 1000 with 2 completions seeds
        // 1002 both in Init and in ReInit, so the two layouts agree.
        System.Random rnd = new System.Random(BlitzHelper.currentUser.ID + progress);
        for (int i = 0; i < m_Entries.Count; i++)
        {
            // Each card is moved to a random sibling slot in turn, so later moves can shift cards
            // placed earlier; the final order still depends only on the seed.
            int target = rnd.Next() % m_Entries.Count;
            m_Entries[i].transform.SetSiblingIndex(target);
        }

        //Mark the bought
        for (int i = 0; i < m_Entries.Count; i++)
        {
            // Bought state is keyed by sibling index, not by card object, so this must run after
            // the reordering above; the stored positions are grid slots.
            m_Entries[i].SetBought(BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey(m_EventID) && BlitzHelper.currentUser.m_TieredGachaProgress[m_EventID].positions != null && BlitzHelper.currentUser.m_TieredGachaProgress[m_EventID].positions.Contains(m_Entries[i].transform.GetSiblingIndex()));
        }

        //Setup resource icon and tooltip
        if (m_BoxDatas.Count > 0)
        {
            string resourceIconPath = m_BoxDatas[0].GetIcon();
            m_ResourceSprite.SetSprite(resourceIconPath);
            m_ResourceID = m_BoxDatas[0].CostItem;

            //Setup tooltip
            if (m_TT != null)
            {
                m_BoxDatas[0].SetTooltip(m_TT);
            }

            m_ResourceCount.text = m_BoxDatas[0].GetCostOwnedAmount().ToString();
        }


        // Scrolling and the bottom gradient are enabled only when more than 14 cards exist, e.g.
        // 15 cards scroll, 14 do not.
        m_Rect.enabled = m_Entries.Count > 14;

        m_TopGradient.SetActive(false);
        m_BottomGradient.SetActive(m_Entries.Count > 14);

        m_Rewards.gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// With reset true the cards are reinitialised and reordered with a fresh seed from eventID's
    /// progress; with reset false only the cost count, bought marks and per-card costs are
    /// refreshed.
    /// </summary>
    public void ReInit(string eventID, bool reset)
    {
        if (reset)
        {
            //Initialize the grid childs
            int index = 0;
            for (int i = 0; i < m_BoxDatas.Count; i++)
            {
                for (int j = 0; j < m_BoxDatas[i].BoxQuantity(); j++)
                {
                    // Existing cards are reused by running index, and new ones are created only
                    // once the list runs out.
                    if (index >= m_Entries.Count)
                    {
                        GameObject cardObject = UnityEngine.Object.Instantiate(this.m_CardObject);
                        cardObject.transform.SetParent(m_Container.transform);
                        cardObject.transform.localScale = Vector3.one;
                        cardObject.transform.localPosition = Vector3.zero;
                        listItem_Card card = cardObject.GetComponent<listItem_Card>();
                        m_Entries.Add(card);
                    }

                    m_Entries[index].Init(m_BoxDatas[i], this, m_EventID);

                    index++;
                }
            }
            int progress = BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey(eventID) ?
                BlitzHelper.currentUser.m_TieredGachaProgress[eventID].num_completed : 0;
            System.Random rnd = new System.Random(BlitzHelper.currentUser.ID + progress);
            for (int i = 0; i < m_Entries.Count; i++)
            {
                int target = rnd.Next() % m_Entries.Count;
                m_Entries[i].transform.SetSiblingIndex(target);
            }
        }

        m_ResourceCount.text = m_BoxDatas[0].GetCostOwnedAmount().ToString();

        //Mark the bought
        for (int i = 0; i < m_Entries.Count; i++)
        {
            m_Entries[i].SetBought(BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey(eventID) && BlitzHelper.currentUser.m_TieredGachaProgress[eventID].positions != null && BlitzHelper.currentUser.m_TieredGachaProgress[eventID].positions.Contains(m_Entries[i].transform.GetSiblingIndex()));
            m_Entries[i].RefreshCost();
        }
    }

    public void CloseCards()
    {
        for (int i = 0; i < m_Entries.Count; i++)
        {
            m_Entries[i].CloseBuy();
        }
    }

    /// <summary>
    /// currency selects the menu: 0 opens resupply for this tier's cost item, 1 the crowns menu,
    /// any other value the coins menu; dif is passed through as the amount missing.
    /// </summary>
    public void ShowRessuply(int dif, System.Action callback, int currency = 0)
    {
        if (currency == 0)
        {
            VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, (menu) =>
            {
                menu.Setup(DB.ItemDB.GetItem(m_ResourceID), menu_Shop.StoreCategory.currencies, dif, true, this, true, callback);
            });
        }
        else if (currency == 1)
        {
            VillageManager.Instance.OpenMenu<menu_OutOfCrowns>(VillageManager.MenuType.Menu_OutOfCrowns, (menu) =>
            {
                menu.Setup(dif);
            });
        }
        else
        {
            VillageManager.Instance.OpenMenu<menu_OutOfCoins>(VillageManager.MenuType.Menu_OutOfCoins, (menu) =>
            {
                menu.Setup(dif);
            });
        }
    }

    public void OpenRewardsMenu()
    {
        // The grid stays alive but hidden while rewards are shown, and Close brings it back.
        m_Rewards.Init(m_BoxDatas);
        m_MainObject.SetActive(false);
    }

    public void Scrolled()
    {
        // normalizedPosition.y is 1 at the top and 0 at the bottom, so the top gradient shows once
        // the user scrolls down slightly and the bottom one shows until the end is nearly reached.
        m_TopGradient.SetActive(m_Rect.normalizedPosition.y <= 0.99f);
        m_BottomGradient.SetActive(m_Rect.normalizedPosition.y >= 0.01f);
    }

    public void Close()
    {
        // While the rewards view is open, Close returns to the grid instead of closing the menu.
        if (m_Rewards.gameObject.activeSelf)
        {
            m_Rewards.CloseMenu();
            m_MainObject.SetActive(true);
        }
        else
        {
            this.CloseMenu();
        }
    }

    public override void UpdateAfterRessuply()
    {
        m_ResourceCount.text = m_BoxDatas[0].GetCostOwnedAmount().ToString();

        for (int i = 0; i < m_Entries.Count; i++)
        {
            m_Entries[i].RefreshCost();
        }
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false,  true, true, true, true, true, true,
                                                  false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
        }
    }
}
