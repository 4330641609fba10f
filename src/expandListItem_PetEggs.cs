/*
 * Loads a pet-egg list row from a resource prefab and shows how many pet eggs the current user
 * holds. Toggling reports the row's index to the owner's callback, and its button opens the pet
 * collection.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
public partial class expandListItem_PetEggs : ExpandableListItem
{

    public static expandListItem_PetEggs Instantiate(Action<int> resp, int index)
    {
        expandListItem_PetEggs res = Instantiate(Resources.Load<expandListItem_PetEggs>(ResourcePaths.LISTITEM_PETEGGS_RESOURCES_PATH));
        res.m_Index = index;
        res.m_Resp = resp;
        res.m_TxtEggCount.text = "<color=#55FFEBFF>" + BlitzHelper.currentUser.GetItemCategoryCount(ItemCategory.petEgg) + " </color> eggs waiting";
        return res;
    }

    public void ToggleState()
    {
        base.ToggleState();
        // The callback runs after the base toggle, so the owner sees the row's new state.
        m_Resp(m_Index);
    }

    public void ButtonCollection()
    {
        VillageManager.Instance.GetMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection).OpenPetCollection();
    }
}
