/*
 * Shows one tier of gacha boxes as a grid of cards, one card per unit of each box's quantity, in
 * an order shuffled deterministically from the user's ID plus the completed count stored for the
 * tier's event. Bought state is restored by matching each card's sibling index against the
 * positions stored in the user's progress, so it depends on the shuffle giving the same order for
 * the same seed. Init must run first, because it loads the box data and event ID that ReInit, the
 * cost refreshes and the rewards view read later. The menu also sends shortfalls to a resupply or
 * out-of-currency menu, switches between the card grid and a rewards sub-view, and shows or hides
 * the scroll gradients.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Core;
using System.Linq;

public class Menu_TieredGacha : GameMenu, IGameMenu
{
    [SerializeField]
    private SpriteSwapper m_ResourceSprite;
    [SerializeField]
    private GameObject m_Container;
    [SerializeField]
    private GameObject m_CardObject;
    [SerializeField]
    private Text m_ResourceCount;
    [SerializeField]
    private subMenu_TieredGachaReward m_Rewards;
    [SerializeField]
    private ScrollRect m_Rect;
    [SerializeField]
    private GameObject m_TopGradient;
    [SerializeField]
    private GameObject m_BottomGradient;
    [SerializeField]
    private GameObject m_MainObject;
    [SerializeField]
    private TooltipButton m_TT;
    [SerializeField]
    private Text m_Title;
    [SerializeField]
    private Text m_Desc;
    [SerializeField]
    private TooltipButton m_InfoButton;


    /// <summary>
    /// Item ID of the first box's cost, set in Init and passed to the resupply menu when the player
    /// is short of it.
    /// </summary>
    private int m_ResourceID;
    /// <summary>
    /// Cards in creation order; their on-screen order comes from their sibling index, which the
    /// shuffle rewrites.
    /// </summary>
    private List<listItem_Card> m_Entries = new List<listItem_Card>();
    private int m_Index = -1;
    private List<GSGachaBox> m_BoxDatas = new List<GSGachaBox>();
    private string m_EventID = string.Empty;

    public void Init(int tierIndex)
    {
        m_Index = tierIndex;
        m_BoxDatas = GSGachaBox.ByTierIndex(tierIndex);
        if (m_BoxDatas == null)
        {
            return;
        }

        // Event ID, title, description and info tooltip all come from the first box, so every box
        // in the tier is treated as belonging to one event.
        m_EventID = m_BoxDatas[0].GetMasterEventID();

        m_Title.text = m_BoxDatas[0].GachaHeaderText.Localize();
        m_Desc.text = m_BoxDatas[0].BelowChestText.Localize();
        m_InfoButton.SetTooltip(m_BoxDatas[0].AboveButtonText);

        for (int i = 0; i < m_BoxDatas.Count; i++)
        {
            // Creates a card per unit of quantity; for example, boxes with quantities 2 and 3 give
            // five cards, and each card keeps a reference to its own box.
            for (int a = 0; a < m_BoxDatas[i].BoxQuantity(); a++)
            {
                GameObject go = Instantiate(m_CardObject);
                go.transform.SetParent(m_Container.transform);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                listItem_Card card = go.GetComponent<listItem_Card>();
                card.Init(m_BoxDatas[i], this, m_EventID);
                m_Entries.Add(card);
            }
        }

        // With no progress for the event the seed is 0, so the order then depends only on the user
        // ID.
        int seed = BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey(m_EventID) ? BlitzHelper.currentUser.m_TieredGachaProgress[m_EventID].num_completed : 0;
        System.Random rng = new System.Random(BlitzHelper.currentUser.ID + seed);

        for (int i = 0; i < m_Entries.Count; i++)
        {
            // Each pass moves one card to a pseudo-random slot in 0..Count-1; later moves can push
            // earlier cards along, so the final order comes from the whole sequence of moves,
            // repeated exactly for the same seed.
            int newIndex = rng.Next() % m_Entries.Count;
            m_Entries[i].transform.SetSiblingIndex(newIndex);
        }

        for (int i = 0; i < m_Entries.Count; i++)
        {
            // A card shows as bought only when progress exists for the event, has a positions
            // list, and that list holds the card's current sibling index.
            m_Entries[i].SetBought(BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey(m_EventID) && BlitzHelper.currentUser.m_TieredGachaProgress[m_EventID].positions != null && BlitzHelper.currentUser.m_TieredGachaProgress[m_EventID].positions.Contains(m_Entries[i].transform.GetSiblingIndex()));
        }

        if (m_BoxDatas.Count > 0)
        {
            string ss = m_BoxDatas[0].GetIcon();
            m_ResourceSprite.SetSprite(ss, false);
            m_ResourceID = m_BoxDatas[0].CostItem;
            if (m_TT != null)
            {
                m_BoxDatas[0].SetTooltip(m_TT);
            }
            m_ResourceCount.text = m_BoxDatas[0].GetCostOwnedAmount().ToString();
        }

        // Scrolling and the bottom fade are only turned on when there are more than 14 cards; the
        // top fade starts hidden.
        m_Rect.enabled = m_Entries.Count > 14;
        m_TopGradient.SetActive(false);
        m_BottomGradient.SetActive(m_Entries.Count > 14);

        m_Rewards.gameObject.SetActive(false);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Refreshes the grid after a purchase or a round change; with reset true, existing cards are
    /// reused in order and new ones are created only when the tier needs more than already exist,
    /// then the order is reshuffled from the seed for eventID.
    /// </summary>
    public void ReInit(string eventID, bool reset)
    {
        if (reset)
        {
            int index = 0;
            for (int i = 0; i < m_BoxDatas.Count; i++)
            {
                for (int a = 0; a < m_BoxDatas[i].BoxQuantity(); a++)
                {
                    if (index >= m_Entries.Count)
                    {
                        GameObject go = Instantiate(m_CardObject);
                        go.transform.SetParent(m_Container.transform);
                        go.transform.localScale = Vector3.one;
                        go.transform.localPosition = Vector3.zero;
                        listItem_Card card = go.GetComponent<listItem_Card>();
                        m_Entries.Add(card);
                    }

                    // Every reused or new card is re-initialised with its box and the event ID
                    // stored by Init.
                    m_Entries[index].Init(m_BoxDatas[i], this, m_EventID);
                    index++;
                }
            }

            int seed = BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey(eventID) ? BlitzHelper.currentUser.m_TieredGachaProgress[eventID].num_completed : 0;
            System.Random rng = new System.Random(BlitzHelper.currentUser.ID + seed);

            for (int i = 0; i < m_Entries.Count; i++)
            {
                int newIndex = rng.Next() % m_Entries.Count;
                m_Entries[i].transform.SetSiblingIndex(newIndex);
            }
        }

        // Runs with or without reset, so owned amount, bought flags and card costs always match
        // the current progress.
        m_ResourceCount.text = m_BoxDatas[0].GetCostOwnedAmount().ToString();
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
    /// currency 0 opens the resupply store for this tier's cost item and passes callback through; 1
    /// opens the out-of-crowns menu; any other value opens the out-of-coins menu. dif is passed to
    /// each of them.
    /// </summary>
    public void ShowRessuply(int dif, Action callback, int currency = 0)
    {
        if (currency == 0)
        {
            VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, delegate(Menu_Resupply menu)
            {
			    menu.Setup(DB.ItemDB.GetItem(m_ResourceID), menu_Shop.StoreCategory.currencies, dif, true, this, true, callback);
            });
        }
        else if(currency == 1)
        {
            VillageManager.Instance.OpenMenu<menu_OutOfCrowns>(VillageManager.MenuType.Menu_OutOfCrowns, delegate (menu_OutOfCrowns menu)
                {
                    menu.Setup(dif);
                });
        }
        else
        {
            VillageManager.Instance.OpenMenu<menu_OutOfCoins>(VillageManager.MenuType.Menu_OutOfCoins, delegate (menu_OutOfCoins menu)
                {
                    menu.Setup(dif);
                });
        }
    }

    /// <summary>
    /// Hides the main grid while the rewards sub-view, filled from the same box list, is shown;
    /// Close reverses this.
    /// </summary>
    public void OpenRewardsMenu()
    {
        m_Rewards.Init(m_BoxDatas);
        m_MainObject.SetActive(false);
    }

    public void Scrolled()
    {
        // ScrollRect's vertical normalized position is 1 at the top and 0 at the bottom, so each
        // fade hides only when the list is within 0.01 of that end.
        m_TopGradient.SetActive(m_Rect.normalizedPosition.y <= 0.99f);
        m_BottomGradient.SetActive(m_Rect.normalizedPosition.y >= 0.01f);
    }

    public void Close()
    {
        // While the rewards view is open, closing only returns to the grid; a second close closes
        // the whole menu.
        if (m_Rewards.gameObject.activeSelf)
        {
            m_Rewards.CloseMenu();
            m_MainObject.SetActive(true);
        }
        else
        {
            CloseMenu();
        }
    }

    /// <summary>
    /// Called after a resupply so the owned count and every card's cost display reflect the new
    /// balance.
    /// </summary>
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
            VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
        }
    }
}
