/*
 * Shows this object and a scene object found by name while the current user owns at least one item
 * of category 4, and hides both otherwise. It rechecks on every ItemManager.OnItemsUpdate event,
 * once in Start, and when SetShowable runs its check. Showing also depends on isShowable, while
 * hiding does not.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;

public partial class SummonKeyNotifier : MonoBehaviour
{    

    void Start()
    {
        ItemManager.OnItemsUpdate += CheckForAvailableSummons;
        m_FxGameObject = GameObject.Find("MotherKey_VillageFX");
        CheckForAvailableSummons( null, null );

        Debug.LogWarning(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> summon key notifier active"); 
    }

    // ------------------------------------------------------------------------
    void OnDestroy()
    {
        // Removes the handler added in Start so the event no longer calls into this destroyed
        // component.
        ItemManager.OnItemsUpdate -= CheckForAvailableSummons;
    }

    // ------------------------------------------------------------------------
    public void SetShowable( bool showable )
    {
        bool startingVisualSequence = !isShowable; // #9978 on first showing, we should check inventory
        showable = true && startingVisualSequence;
        bool forceCheckInventory = startingVisualSequence;
        isShowable = showable;

        if ( !isShowable && this.gameObject.activeInHierarchy)
        {
            SetVisualsActive(false);
        }

        if ( forceCheckInventory )
        {
            CheckForAvailableSummons( null, null );
        }
    }

    // ------------------------------------------------------------------------
    public void CheckForAvailableSummons( Dictionary<int, int> newItems, string source )
    {
        newKeysAvailable = false;

        // The event's item and source arguments are not read; the scan covers the user's whole
        // item table and stops at the first matching item with a positive count.
        if(BlitzHelper.currentUser.items!=null)
        foreach ( int itemID in BlitzHelper.currentUser.items.Keys )
        {
            GSItem item = DB.ItemDB.GetItem(itemID);
            if(item==null)
            {
                Debug.LogWarning("couldn't find item for itemID " + itemID + " while looking for summon keys");
                continue;
            }
            if ( item.category == 4 
                    && BlitzHelper.currentUser.items[itemID] > 0 )
            {
                newKeysAvailable = true;
                break;
            }

        }


        // Without keys both objects are hidden whatever isShowable is; with keys they are shown
        // only while isShowable is true, and otherwise left as they are.
        if ( !newKeysAvailable )
        {
            SetVisualsActive(false);
        }
        else if ( newKeysAvailable && isShowable )
        {
            SetVisualsActive(true);
        }
    }

    // ------------------------------------------------------------------------
    void SetVisualsActive( bool b )
    {
        if(m_FxGameObject!=null)
        {
            m_FxGameObject.SetActive(b);
        }
        else
        {
            // If the scene object was missing at Start it is looked up again here, but it is only
            // switched on or off on a later call.
            m_FxGameObject = GameObject.Find("MotherKey_VillageFX");
        }
        // Hiding this object leaves the event handler attached, so a later items update can show
        // it again.
        this.gameObject.SetActive(b);
    }
}
