using UnityEngine;
using DB;
using UnityEngine.UI;
using System;

/// <summary>
/// Submenu that shows the available boost items and allows the player to use them.
/// </summary>
public partial class submenu_BoostItems : SubMenu
{
	private static readonly int s_FirstRagePotion = 511;
	private static readonly int s_LastRagePotion = 513;

	public submenu_BoostItems() { }

    /// <summary>
    /// Setups the specified raid event.
    /// </summary>
    /// <param name="raidEvent">The raid event.</param>
    /// <param name="useBoostAction">The use boost action.</param>
	public void Setup(RaidEvent raidEvent, Action<int> useBoostAction)
	{
        m_Event = raidEvent;
        m_UseBoostAction = useBoostAction;
        Refresh();
	}

    /// <summary>
    /// Refreshes this instance.
    /// </summary>
    public void Refresh()
    {
        // Clearing first keeps repeated Refresh calls from stacking duplicate entries in the list.
        m_BoostItemList.Clear();
        // The id range is inclusive at both ends, so ids 511, 512 and 513 are all looked up.
        for (int itemId = s_FirstRagePotion; itemId <= s_LastRagePotion; itemId++)
        { 
            GSItem item = DB.ItemDB.GetItem(itemId);
            // Only items of category 28 get a list entry; any other item in the range is skipped.
            if (item.category == 28)
            {
                // instatiate a new boost item        	
                listItem_EventRaidRagePotion newBoostItem = UnityEngine.Object.Instantiate(m_ListItemPrefab);

                // and put it into the scrollbox
                newBoostItem.Setup(m_Event.id, item.ID, m_UseBoostAction);

                Debug.LogWarning("[submenu_BoostItems] adding boost item: " + item.ID + " of property" + item.property);
                // The instance is activated explicitly, so it shows even when the prefab is stored
                // inactive.
                newBoostItem.gameObject.SetActive(true);
                m_BoostItemList.AddItem(newBoostItem.GetComponent<RectTransform>());
            }
        }
    }

    /// <summary>
    /// Called when [disable].
    /// </summary>
    protected override void OnDisable()
    {
        // Entries are cleared on disable, so the list is rebuilt the next time Refresh runs.
        m_BoostItemList.Clear();
        
        base.OnDisable();
    }

}
