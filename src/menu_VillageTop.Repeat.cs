using Core;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/**
* This is the village's top bar that has an xp/level readout, and some economy amounts.
* It's located in the village's base UI but set inactive until a user logs in and actually hits the village. Then it populates all of its data.
* Even though it may have scripts that run on Start, the login scene does not even initialize the Village.
*/
public partial class menu_VillageTop : MonoBehaviour
{
	/**
	* ItemReadout is used by Tutorial's quest system.
	*/
	public ItemReadout ItemReadout { get { return m_ItemReadout; } }

	/// <summary>
	/// Only the flags given here decide what shows; sections whose field is null are skipped.
	/// </summary>
	public void Setup(bool rootIsVisible, bool showUsername = true, bool showCurrency = true, bool showOptions = true, bool showPVEStam = true, bool showChat = true, bool showQuests = true,
		bool showQuickLoot = false, bool showExtraItems = false, bool showFriends = false, bool showItem = false, bool hideCoins = false)
    {

		if (m_ObjectsToFlicker != null)
		{
			for (int i = 0; i < m_ObjectsToFlicker.Length; i++)
			{
				// Turning each object off and on again restarts it, which replays any flicker
				// animation it runs on enable.
				m_ObjectsToFlicker[i].SetActive(false);
				m_ObjectsToFlicker[i].SetActive(true);
			}
		}

		gameObject.SetActive(rootIsVisible);
		usernameSection.SetActive(showUsername);
		currencySection.SetActive(showCurrency);
		if (optionsSection != null)
		{
			// The options section is destroyed on the first call whatever showOptions says, and
			// the field is set to null so later calls skip it.
			Destroy(optionsSection);
			optionsSection = null;
		}

		// Extra items only show when the village has a readout override, even if showExtraItems is
		// true.
		extraItems.SetActive(showExtraItems && VillageManager.Instance.ReadoutOverride != null);

		if (pveStamSection != null)
		{
			pveStamSection.SetActive(showPVEStam);
		}

		if (chatSection != null)
		{
			chatSection.SetActive(showChat);
		}

		if (m_FriendsSection != null)
		{
			m_FriendsSection.SetActive(showFriends);

		}

		if(m_CoinsSection != null)
        {
			m_CoinsSection.SetActive(!hideCoins);
        }
		
		if (m_ItemReadout != null)
		{
			m_ItemReadout.gameObject.SetActive(showItem);
		}
		questList.SetActive(showQuests);
		quickLootSection.SetActive(showQuickLoot);

		// Hook up the tool tip when its content is determined by the village's overridden readout system.
		if (VillageManager.Instance.ReadoutOverride != null)
		{
			m_TT.GenerateFromItem(DB.ItemDB.GetItem(VillageManager.Instance.ReadoutOverride.item_id));
		}
	}

	public void UpdateReadout()
	{
		if (VillageManager.Instance != null)
		{
			//Popup amounts.
			if (VillageManager.Instance.ReadoutOverride != null && BlitzHelper.currentUser != null)
			{
				int v;
				// If the user does not own the item, TryGetValue leaves v at 0 and the readout
				// shows zero.
				BlitzHelper.currentUser.items.TryGetValue(VillageManager.Instance.ReadoutOverride.item_id, out v);
				// A cap of zero or less shows the bare count, e.g. "7"; a positive cap shows
				// "7/20".
				m_TxtExtra.text = VillageManager.Instance.ReadoutOverride.cap <= 0 ? v.ToString() : v.ToString() + "/" + VillageManager.Instance.ReadoutOverride.cap.ToString();

				m_ExtraItemIcon.SetSprite(DB.ItemDB.GetItem(VillageManager.Instance.ReadoutOverride.item_id).img);

				// Listeners are cleared before one is added, so repeated updates never stack
				// handlers on the button.
				m_ExtraButton.onClick.RemoveAllListeners();
				if (VillageManager.Instance.ReadoutOverride.readoutCategory == ReadoutEvent.ReadoutCategory.dailyDungeon
					|| VillageManager.Instance.ReadoutOverride.readoutCategory == ReadoutEvent.ReadoutCategory.portalTokens
					|| VillageManager.Instance.ReadoutOverride.readoutCategory == ReadoutEvent.ReadoutCategory.portalTokensVM)
				{
					m_ExtraButton.onClick.AddListener(VillageManager.Instance.ButtonShopPacks);
				}
				else
				{
					m_ExtraButton.onClick.AddListener(VillageManager.Instance.ButtonShopCurrencies);
				}
			}
		}
	}

	public RectTransform GetItemReadoutTransform()
	{
		return m_ItemReadout.ImageTransform;
	}
}
