/*
 * Fills a layout with one list item per battle modifier on a battle's map, found through the
 * battle's mapID. ShowModifiers clears earlier items first, so repeated calls replace the list
 * instead of adding to it.
 */
using UnityEngine;
using DB;

public partial class BattleModifierList : MonoBehaviour {
	public void SetDesaturated(bool desaturated) {
        foreach (listItem_BattleModifier listItem in m_ListItems) {
            UIDesaturater.SetDesaturated(listItem.gameObject, desaturated);
        }
    }

    /// <summary>
    /// Show the modifiers for the given battle.
    /// </summary>
    /// <returns>True if modifiers, false if none.</returns>
    public bool ShowModifiers(int battleID) {
        Clear();

        // Find the battle.
        BattleDB.BattleDBItem battle = BattleDB.GetBattleByID(battleID);
        // A missing battle or map leaves the list empty and returns false.
        if (battle == null) return false;

        GSMap map = GSMap.GetMap(battle.mapID);
        if (map == null) return false;

        for (int i = 0; i < map.m_BattleModifierIDs.Length; ++i) {
            listItem_BattleModifier listItem = Instantiate<listItem_BattleModifier>(m_ListItemPrefab);
            listItem.Initialize(map.m_BattleModifierIDs[i]);
            // Passing false keeps the item's local layout values instead of its world position.
            listItem.transform.SetParent(m_Layout, false);
            m_ListItems.Add(listItem);
        }

        return (map.m_BattleModifierIDs.Length > 0);
    }

    private void Clear() {
        for (int i = 0; i < m_ListItems.Count; ++i) {
            // The null check skips items that were already destroyed elsewhere.
            if (m_ListItems[i] != null) Destroy(m_ListItems[i].gameObject);
        }
        m_ListItems.Clear();
    }
}
