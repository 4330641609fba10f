/*
 * Builds and drives a summon-key row in an expandable list, backed by a map from item ID to count
 * for one key group. The static Instantiate loads the prefab and picks the item to show: the first
 * key, or the VIP timed-key item for free keys. It then sets the texts, skin, banners and tutorial
 * lock and calls UpdateQuantity. UpdateQuantity and Update keep the count visuals and the free-key
 * countdown current, and ask the server to recheck timed keys when the countdown ends.
 */
using UnityEngine;
using ServerObjects;
using DB;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System;
using Spine.Unity;
using Spine;
using AnimationState = Spine.AnimationState;
using I2.Loc;

public partial class expandListItem_SummonKey : ExpandableListItem
{
    /// <summary>
    /// IsFreeKey and IsStarKey look for these item IDs among the group's keys.
    /// </summary>
    private static int s_freeSummonKeyID = 210;
    private static int s_starKeyID = 230;

    private List<string> m_PossibleRewardAvatars = new List<string>();
    /// <summary>
    /// The negative default keeps Update's banner logic idle for every row that Instantiate did not
    /// give a countdown.
    /// </summary>
    private float freeTimeLeft = -10f;
    private float m_SwapTimeMax = 1.9f;
    private float m_SwapDuration = 0.45f;

    /// <summary>
    /// Sums every count in the group, e.g. counts 1 and 2 give 3; an unassigned group gives 0.
    /// </summary>
    public int GetItemQuantity()
    {
        if (m_GroupedItems == null)
            return 0;
        int quantity = 0;
        foreach(int i in m_GroupedItems.Keys)
        {
            quantity += m_GroupedItems[i];
        }
        return quantity;
    }

    public bool IsFreeKey()
    {
        if (m_GroupedItems != null)
        {
            return m_GroupedItems.ContainsKey(s_freeSummonKeyID);
        }

        return false;
    }
    
    public bool IsStarKey()
    {
        return m_GroupedItems != null && m_GroupedItems.Keys.Contains(s_starKeyID);
    }

    public static expandListItem_SummonKey Instantiate(Dictionary<int, int> groupedItems, Action<expandListItem_SummonKey> resp)
    {
        // The shown item comes from the first key the dictionary yields; the loop breaks after one
        // lookup.
        expandListItem_SummonKey res = Instantiate(Resources.Load<expandListItem_SummonKey>("UI/ListItems/ExpandListItem_SummonKey"));
        GSItem item = null;
        res.m_GroupedItems = groupedItems;
        foreach (int i in groupedItems.Keys)
        {
            item = ItemDB.GetItem(i);
            break;
        }

        // if we're a free key, get the correct item to show based on current VIP level.
        if(res.IsFreeKey())
        {
            // The highest timed-key VIP benefit the player's points reach names a summon key, and
            // that key's item replaces the first one; with no benefit the first item stays.
            GSVipBenefit benefit = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.TimedKey, Singleton<VipManager>.Instance.VipPoints);
            if(benefit != null)
            {
                item = ItemDB.GetItem(GSStaticData<GSSummonKey>.ByID(benefit.StringVariable).itemID);
            }
        }

        res.m_TxtName.text = item.localizedDisplayName;
        res.m_TxtDesc.text = item.localizedDisplayDescription;

        res.m_Resp = resp;
        if (res.m_SkeletonAnimKey.Skeleton != null)
        {
            // If the skeleton has no skin by the item's image name, SetSkin throws and the row
            // falls back to the "default" skin.
            try
            {
                res.m_SkeletonAnimKey.Skeleton.SetSkin(item.img);
            }
            catch
            {
                res.m_SkeletonAnimKey.Skeleton.SetSkin("default");
            }
        }
        else
        {
            Debug.LogError("SKELETEN IS NULL: itemID: " + item.ID);
        }

        NotificationHandler.SetAssociatedID(res.gameObject, item.ID);

        // Disable referral summon key if we're in a tutorial.
        if (IntroTutorialManager.isTutorial)
        {
            // Blocks toggling and the info button while the intro tutorial runs.
            Button[] buttons = res.gameObject.GetComponentsInChildren<Button>();
            foreach (Button button in buttons)
            {
                button.interactable = false;
            }
        }

        res.m_FreeSummonBanner.SetActive(false);
        res.m_NewSummonBanner.SetActive(false);
        if (res.IsFreeKey()) 
        {
            // Seconds until the next UTC boundary of a 28800 s (8 hour) period; e.g. a boundary
            // 1800 s away starts the countdown at 1800.
            res.freeTimeLeft = DBTimeHelper.NextUTCAlignedPeriod(8 * 60 * 60) - DBTimeHelper.GetCurrentDBTimestamp();
            res.m_VIPIcon.SetActive(res.GetItemQuantity() > 0);
        }

        // hide star key
        if(res.IsStarKey() && VillageManager.Instance != null)
        {
            // The row stays inactive until the VillageManager coroutine shows it; OnEnable then
            // zoops it in.
            res.gameObject.SetActive(false);
            VillageManager.Instance.StartCoroutine(VillageManager.Instance.DelayZoopForStarKey(res));
        }

        // Runs last so the quantity visuals match the group just assigned.
        res.UpdateQuantity();
        return res;
    }

    public GSItem GetFirstItem()
    {
        foreach (int i in m_GroupedItems.Keys)
        {
            if (i > 0)
                return ItemDB.GetItem(i);
        }
        return null;
    }
    /// <summary>
    /// NOTE: This assumes that there is only 1 item with the highest priority value.
    /// </summary>
    public GSItem GetFirstItemWithValue()
    {
        // Takes the first positive-ID item held at least once, falling back to GetFirstItem when
        // every count is zero.
        foreach (int i in m_GroupedItems.Keys)
        {
            if (i > 0 && m_GroupedItems[i] > 0)
                return ItemDB.GetItem(i);
        }
        return GetFirstItem();
    }

    public List<GSItem> GetItemList()
    {
        List < GSItem > items = new List<GSItem>();
        foreach (int i in m_GroupedItems.Keys)
        {
            if (i > 0)
                items.Add(ItemDB.GetItem(i));
        }
        return items;
    }

    public GSItem GetItemWithValue(int id)
    {
        if (m_GroupedItems.ContainsKey(id))
            return ItemDB.GetItem(id);
        else
            return GetFirstItem();
    }

    public GSItem GetLastItem()
    {
        // Keeps the last key enumerated; an empty group or a last key of zero or below gives null.
        int itemId = 0;
        foreach (int i in m_GroupedItems.Keys)
        {
            itemId = i;
        }
        GSItem item = null;
        if (itemId > 0)
            item = ItemDB.GetItem(itemId);

        return item;
    }

    public GSItem GetItemWithQuantity()
    {
        // Unlike the other lookups, this does not skip non-positive IDs.
        foreach (int i in m_GroupedItems.Keys)
        {
            if (m_GroupedItems[i] > 0)

                return ItemDB.GetItem(i);
        }
        return null;
    }

    public void ToggleState()
    {
        base.ToggleState();

        if (m_Resp != null)
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            m_Resp(this);
        }
    }

    public void ButtonInfo()
    {
        if (ignoreInputForTutorial || m_GroupedItems == null)
            return;
        if (m_GroupedItems.Keys.Count > 0)
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
            GSItem itemWithValue = GetFirstItemWithValue();
            List<GSItem> keys = GetItemList();
            if (keys.Count > 0)
            {
                // With a timed-key benefit, its key item replaces the held-item choice if this
                // group contains it, otherwise the first positive-ID item does.
                GSVipBenefit benefit = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.TimedKey,
                    Singleton<VipManager>.Instance.VipPoints);
                if (benefit != null)
                {
                    itemWithValue = GetItemWithValue(GSStaticData<GSSummonKey>.ByID(benefit.StringVariable).itemID);
                }
            }

            VillageManager.Instance.GetMenu<menu_HeroSummoner>().KeyInfoSelected(itemWithValue, keys);
        }
    }

    void UpdateQuantity()
    {
        // e.g. 0 gives "x0", time scale 0, material 1 and no trigger; 3 gives "x3", time scale 1
        // and material 0.
        currentQuantity = GetItemQuantity();
        m_TxtQuantity.text = "x" + currentQuantity;
        if (m_SkeletonAnimKey.AnimationState != null)
            m_SkeletonAnimKey.AnimationState.TimeScale = currentQuantity <= 0 ? 0 : 1;
        m_SkeletonAnimKey.material = m_GreyscaleStateMaterials[currentQuantity > 0 ? 0 : 1];
        m_StoneBackground.interactable = currentQuantity < 1;
        // only show particles with quantity
        m_KeyGraphicTrigger.enabled = currentQuantity > 0;
    }

    void OnEnable()
    {
        UpdateQuantity();

        // ZOOP!
        if (IsStarKey())
        {
            ZoopAnimation.StartZoop(gameObject, true);
        }
    }

    int currentQuantity = -1;
    void Update()
    {
        if (freeTimeLeft > 0 && !m_FreeSummonBanner.activeInHierarchy)
        {
            m_FreeSummonBanner.SetActive(true);
        }

        if (m_FreeSummonBanner.activeInHierarchy && freeTimeLeft > 0)
        {
            // Unscaled time keeps the countdown at real-time speed whatever the game's time scale.
            freeTimeLeft -= Time.unscaledDeltaTime;

            if (GetItemQuantity() > 0)
            {
                LocUtil.AssignText(m_TxtFreeSummonTime, ScriptLocalization.TXT_SCRIPTS_Generic_New.ToUpper());
                m_NewSummonBanner.SetActive(false);
                m_FreeSummonBanner.SetActive(false);
            }
            else
            {
                m_TxtFreeSummonTime.text = TimeStringConverter.SecToString((int)freeTimeLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            }

            // This check is reached only in the frame the countdown drops below zero, because the
            // block needs a positive value on entry. With no keys held, it asks the server once;
            // checkingTimedKey blocks repeats until the reply refreshes the quantity.
            if (freeTimeLeft < 0 && GetItemQuantity() <= 0 && !checkingTimedKey)
            {
                checkingTimedKey = true;
                ServerManager.Instance.SendMSG_checkTimedKey(delegate (ServerObj_Response resp)
                {
                    checkingTimedKey = false;
                    UpdateQuantity();
                });
            }
        }
    }
}
