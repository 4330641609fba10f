/*
 * Drives one key row in the summon list: it shows a key or craftable item and its total count, and
 * plays glow effects while the count is positive. Setup stores the id-to-count dictionary, and
 * every lookup and total afterwards reads that dictionary. UpdateQuantity runs from Setup,
 * OnEnable and the timed-key server reply, and switches the visual state. For the free key, Update
 * counts down to the next refresh and asks the server once when it runs out. ToggleState and
 * ButtonInfo pass the row's selection to the callback and to the summoner menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;
using DB;
using System.Linq;

/// <summary>
/// NOTE: this script is also used for Common Crafting Materials and other Craftables
/// Script for prefab of listItem that lives inside of an ExpandList
/// The prefabs that use this script, should also have an ExpandableListItem attached to them
/// </summary>
public partial class expandListItem_SummonKey : ExpandableListItem
{
    // category lists
	public List<string> m_PossibleRewardAvatars = new List<string>();
    /// <summary>
    /// Starts negative so that Update's countdown stays idle until Setup sets a positive value for
    /// a free key.
    /// </summary>
    public float freeTimeLeft = -10;

    public float m_SwapTimeMax = 1.9f;
    public float m_SwapDuration = 0.45f;

    private Color glowColor = Color.white;
    private Color particleColor = Color.white;

	//----------------------------------------------------------
	
	// Private Fields
    private int currentQuantity = -1;
	Dictionary<int,int> m_GroupedItems;
    /// <summary>
    /// Item IDs compared against the dictionary keys by IsFreeKey and IsStarKey.
    /// </summary>
    public static int s_freeSummonKeyID = 210;
    public static int s_starKeyID = 230;

    /// <summary>
    /// Sums the counts over all keys, for example {210:1, 211:2} gives 3; returns 0 before Setup
    /// has run.
    /// </summary>
    public int GetItemQuantity()
    {
        // can't determine quantity if there are no items
        if (m_GroupedItems == null)
            return 0;

        int quantity = 0;

        foreach (int item_id in m_GroupedItems.Keys)
        {
            quantity += m_GroupedItems[item_id];
        }

        return quantity;
    }

    public bool IsFreeKey()
    {
        return m_GroupedItems != null && m_GroupedItems.ContainsKey(s_freeSummonKeyID);
    }

    public bool IsStarKey()
    {
        return m_GroupedItems != null && m_GroupedItems.Keys.Contains(s_starKeyID);
    }

    /// <summary>
    /// Main function, always have a list of items, group by ID, populate UI with appropriate image, name, description
    /// Pass back to parent script the newly created gameobject; parent script will then populate with its sub GameObjects
    /// </summary>
    /// <param name="groupedItems">Grouped items.</param>
    /// <param name="resp">Resp.</param>
    public void Setup(Dictionary<int, int> groupedItems, System.Action<expandListItem_SummonKey> resp)
    {
        GSItem item = null;
        m_GroupedItems = groupedItems;

        // Only the first key is examined because of the break below. IsFreeKey checks the whole
        // dictionary, not just this key.
        foreach (int item_id in groupedItems.Keys)
        {
            item = ItemDB.GetItem(item_id);

            if (IsFreeKey())
            {
                // use our highest TimedKey benefit to determine the key id to use
                var timedKeyVipBenefit = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.TimedKey, VipManager.Instance.VipPoints);
                // With a TimedKey VIP benefit, the row shows that benefit's key item instead of
                // the first key.
                if (timedKeyVipBenefit != null)
                {
                    var highestTimedKey = GSStaticData<GSSummonKey>.ByID(timedKeyVipBenefit.StringVariable);
                    item = ItemDB.GetItem(highestTimedKey.itemID);
                }

            }
            break;
        }

        m_TxtName.text = item.localizedDisplayName;
        m_TxtDesc.text = item.localizedDisplayDescription;
        m_Resp = resp;
        m_KeyImage.SetSprite(item.img, false);

        // fill in glow colors
        GSSummonKey keyData = GSSummonKey.ByItemID(item.ID);
        if (keyData != null)
        {
            glowColor = keyData.GlowColor;
            particleColor = keyData.ParticleColor;
        }

        //set notifications
        NotificationHandler.SetAssociatedID(gameObject, item.ID);


        // During the tutorial every child button is disabled, including nested ones.
        if (IntroTutorialManager.isTutorial)
        {
            Button[] buttons = gameObject.GetComponentsInChildren<Button>();
            foreach (Button b in buttons)
            {
                b.interactable = false;
            }
        }

        m_FreeSummonBanner.SetActive(false);
        m_NewSummonBanner.SetActive(false);

        // additional logic for free summon button
        if (IsFreeKey())
        {
            // The countdown is the gap between the aligned period boundary returned here and the
            // current DB timestamp; Update counts it down.
            freeTimeLeft = DBTimeHelper.NextUTCAlignedPeriod(28800L) - DBTimeHelper.GetCurrentDBTimestamp();            
            // Uses the total over all keys in the dictionary, not just the free key's count.
            m_VIPIcon.SetActive(GetItemQuantity() > 0);
        }

        if (IsStarKey() && VillageManager.Instance != null)
        {
            // The coroutine runs on VillageManager because Unity cannot run a coroutine on an
            // inactive GameObject.
            gameObject.SetActive(false);
            VillageManager.Instance.StartCoroutine(VillageManager.Instance.DelayZoopForStarKey(this));
        }

        UpdateQuantity();
        
    }

	/// <summary>
	/// Returns the first positive ID in dictionary order, or null if there is none; the count is
	/// ignored.
	/// </summary>
	public GSItem GetFirstItem()
	{
		foreach (int item_id in m_GroupedItems.Keys) 
		{
			if (item_id <= 0)
			{
				continue;
			}

			return ItemDB.GetItem(item_id);
		}

		return null;
	}
    
    /// <summary>
    /// Prefers a positive ID with a positive count. If there is none, it falls back to
    /// GetFirstItem, so the result can have zero count.
    /// </summary>
    public GSItem GetFirstItemWithValue()
    {
        foreach (int item_id in m_GroupedItems.Keys)
        {
            if (item_id <= 0 || m_GroupedItems[item_id] <= 0)
            {
                continue;
            }

            return ItemDB.GetItem(item_id);
        }

        return GetFirstItem();
    }

    public List<GSItem> GetItemList()
    {
        List<GSItem> itemList = new List<GSItem>();

        foreach (int item_id in m_GroupedItems.Keys)
        {
            if (item_id <= 0)
            {
                continue;
            }
            itemList.Add(ItemDB.GetItem(item_id));
        }

        return itemList;

    }

    /// <summary>
    /// Only checks that the key is present, so a zero count still matches; otherwise it falls back
    /// to GetFirstItem.
    /// </summary>
    public GSItem GetItemWithValue( int id)
    {
        if(m_GroupedItems.ContainsKey(id))
        {
            return ItemDB.GetItem(id);
        }

        return GetFirstItem();

    }

    /// <summary>
    /// Takes the last key in enumeration order; returns null for an empty dictionary or a
    /// non-positive last key.
    /// </summary>
    public GSItem GetLastItem()
    {
        int item_id = 0;
        foreach (int inner_id in m_GroupedItems.Keys)
        {
            item_id = inner_id;
        }

        GSItem item = null;
        if (item_id > 0)
        {
            item = ItemDB.GetItem(item_id);
        }
        return item;
    }

    /// <summary>
    /// Unlike the other getters, it does not filter out non-positive IDs; returns null when every
    /// count is zero.
    /// </summary>
    public GSItem GetItemWithQuantity()
    {
        foreach(int item_id in m_GroupedItems.Keys)
        {
            if (m_GroupedItems[item_id] > 0)
            {
                return ItemDB.GetItem(item_id);
            }
        }
        return null;
    }

    public void ToggleState()
    {
        base.ToggleState();

        // if anyone has been listening, execute
        if (m_Resp != null)
        {
            // The click sound and callback happen only when Setup supplied a callback.
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            m_Resp(this);
        }
    }

    public void ButtonInfo()
    {

        if (ignoreInputForTutorial == true || m_GroupedItems == null)
            return;

        if (m_GroupedItems.Keys.Count > 0)
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);

            // The default is the first owned key. A TimedKey VIP benefit then replaces it with
            // that key's item, or with GetFirstItem if that ID is not in the dictionary.
            GSItem item = GetFirstItemWithValue();
            

            List<GSItem> itemList = GetItemList();
            if (itemList.Count > 0)
            {
                // use our highest TimedKey benefit to determine the key id to use
                var timedKeyVipBenefit = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.TimedKey, VipManager.Instance.VipPoints);
                if(timedKeyVipBenefit != null)
                {
                    var highestTimedKey = GSStaticData<GSSummonKey>.ByID(timedKeyVipBenefit.StringVariable);
                    item = GetItemWithValue(highestTimedKey.itemID);
                }


            }
            

            VillageManager.Instance.GetMenu<menu_HeroSummoner>().KeyInfoSelected(item, itemList);

        }

    }

    /// <summary>
    /// Effects switch on the animation's playing state, so they only change when the count crosses
    /// zero, not on every call.
    /// </summary>
    void UpdateQuantity()
    {
        currentQuantity = GetItemQuantity();
        m_TxtQuantity.text = "x" + currentQuantity.ToString();

        if (currentQuantity > 0 && !m_KeyAnimation.isPlaying)
        {
            m_KeyAnimation.Play();
            m_KeyParticles.Play();
            UIDesaturater.SetDesaturated(m_KeyImage.gameObject, false);
            m_KeyGlow.color = glowColor;
            var main = m_KeyParticles.main;
            main.startColor = particleColor;
        }
        else if (currentQuantity <= 0 && m_KeyAnimation.isPlaying)
        {
            m_KeyAnimation.Stop();
            m_KeyParticles.Stop();
            UIDesaturater.SetDesaturated(m_KeyImage.gameObject, true);
            m_KeyGlow.color = Color.white;
            var main = m_KeyParticles.main;
            main.startColor = Color.white;
        }

        // cannot interact with the Button if player still has a key
        m_StoneBackground.interactable = currentQuantity < 1;
        m_KeyGraphicTrigger.enabled = currentQuantity > 0;
    }

	void OnEnable()
	{
        UpdateQuantity();

        // A star key row that is hidden by Setup and re-enabled later gets its zoop animation
        // here.
        if (IsStarKey())
        {
            ZoopAnimation.StartZoop(gameObject, true, null);
        }

	}
    
    /// <summary>
    /// Guards against a second timed-key request while one is still waiting for its reply.
    /// </summary>
    bool checkingTimedKey = false;
    void Update()
    {
        // Keeps the banner visible while any countdown remains.
        if (freeTimeLeft > 0 && !m_FreeSummonBanner.activeInHierarchy)
        {
            m_FreeSummonBanner.SetActive(true);
        }

        if (m_FreeSummonBanner.activeInHierarchy && freeTimeLeft > 0)
        {
            // Unscaled time keeps the countdown running when Time.timeScale is changed.
            freeTimeLeft -= Time.unscaledDeltaTime;

            // free summon refreshed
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

            // Once the timer runs out without a key, ask the server to refresh our Timed Key availability.
            if (freeTimeLeft < 0 && GetItemQuantity() <= 0 && checkingTimedKey == false)
            {
                checkingTimedKey = true;
                ServerManager.Instance.SendMSG_checkTimedKey((ServerObjects.ServerObj_Response resp) =>
                {
                    checkingTimedKey = false;

                    UpdateQuantity();

                });

            }

        }
    }
}
