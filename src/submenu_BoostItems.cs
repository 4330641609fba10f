/*
 * Lists rage-potion boost items for a raid event. Setup stores the event and use callback, then
 * Refresh rebuilds the list. OnDisable empties it again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;
using Tweening;
using Core;

public partial class submenu_BoostItems : SubMenu
{
    private static int s_FirstRagePotion = 511;
    private static int s_LastRagePotion = 513;

    public void Setup(RaidEvent raidEvent, Action<int> useBoostAction)
    {
        m_Event = raidEvent;
        m_UseBoostAction = useBoostAction;

        Refresh();
    }

    public void Refresh()
    {
        // clear old
        m_BoostItemList.Clear();

        // Both bounds are inclusive, so at most three item IDs (511, 512, 513) are checked. Any
        // item whose category is not 28 is skipped.
        for (int i = s_FirstRagePotion; i <= s_LastRagePotion; i++)
        {
            GSItem item = DB.ItemDB.GetItem(i);
            if (item.category != 28)
            {
                continue;
            }

            listItem_EventRaidRagePotion newItem = Instantiate(m_ListItemPrefab);


            // Each entry gets the event ID, the item ID and the shared callback passed to Setup.
            newItem.Setup(m_Event.id, item.ID, m_UseBoostAction);

            Debug.LogWarning("[submenu_BoostItems] adding boost item: " + item.ID + " of property" + item.property);
            newItem.gameObject.SetActive(true);

            m_BoostItemList.AddItem(newItem.GetComponent<RectTransform>());
        }
    }

    protected override void OnDisable()
    {
        m_BoostItemList.Clear();

        base.OnDisable();
    }
}
