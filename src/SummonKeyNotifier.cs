/*
 * Shows this object and a scene object named MotherKey_VillageFX while the current user holds at
 * least one item of category MOTHER_KEY_SUMMON_BUY_IN, rechecking on every
 * ItemManager.OnItemsUpdate. SetShowable can suppress the visuals. The subscription made in Start
 * lasts until OnDestroy, so updates still arrive while the object is deactivated and can switch it
 * back on.
 */
using System.Collections.Generic;
using UnityEngine;

public class SummonKeyNotifier : MonoBehaviour
{
    bool newKeysAvailable = false;

    GameObject m_FxGameObject = null;
    bool loop = true;
    private bool isActive = true;

    bool isShowable = true;

    private void Start()
    {
        ItemManager.OnItemsUpdate += CheckForAvailableSummons;
        m_FxGameObject = GameObject.Find("MotherKey_VillageFX");
        CheckForAvailableSummons(null, null);
        Debug.LogWarning(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> summon key notifier active");
    }

    private void OnDestroy()
    {
        ItemManager.OnItemsUpdate -= CheckForAvailableSummons;
    }

    public void SetShowable(bool showable)
    {
        // A recheck runs only on a change from hidden to showable.
        bool doCheck = showable && !isShowable;
        isShowable = showable;

        if (!isShowable && gameObject.activeInHierarchy)
        {
            SetVisualsActive(false);
        }

        if (doCheck)
        {
            CheckForAvailableSummons(null, null);
        }
    }

    public void CheckForAvailableSummons(Dictionary<int, int> newItems, string source)
    {
        newKeysAvailable = false;

        if ( BlitzHelper.currentUser.items != null )
        {
            foreach (int idx in BlitzHelper.currentUser.items.Keys)
            {
                GSItem itm = DB.ItemDB.GetItem(idx);
                if (itm == null)
                {
                    Debug.LogWarning("couldn't find item for itemID " + idx + " while looking for summon keys");
                    continue;
                }
                // One item with a count above zero is enough, so the scan stops there.
                if (itm.category == (int) ItemCategory.MOTHER_KEY_SUMMON_BUY_IN && BlitzHelper.currentUser.items[idx] > 0)
                {
                    newKeysAvailable = true;
                    break;
                }
            }
        }
        // When keys exist but isShowable is false, neither branch runs and the visuals keep their
        // state.
        if (!newKeysAvailable)
        {
            SetVisualsActive(false);
        }
        else if (newKeysAvailable && isShowable)
        {
            SetVisualsActive(true);
        }
    }

    void SetVisualsActive(bool b)
    {
        if (m_FxGameObject != null)
        {
            m_FxGameObject.SetActive(b);
        }
        else
        {
            // If the FX object was not found before, it is searched for again but only toggled on
            // a later call.
            m_FxGameObject = GameObject.Find("MotherKey_VillageFX");
        }
        gameObject.SetActive(b);
    }
}
