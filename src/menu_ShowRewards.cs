/*
 * Collects rewards, either given directly or summed from a server response, into a RewardsToShow
 * and opens the rewards menu through VillageManager. Once the opened menu instance is handed back,
 * Setup hides the reward elements and starts a coroutine for the reward sequence, passing along
 * the optional end callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using ServerObjects;

public partial class menu_ShowRewards : GameMenu {
	
	/// <summary>
	/// Sets the fade-in and fade-out times of the black background.
	/// </summary>
	public menu_ShowRewards() : base() {
		m_Animtime_blackBGIn = 0.1f;
		m_Animtime_blackBGOut = 0.22f;
		
	}
	
	public static void ShowRewards(int crowns, int coins, Action<bool> endCallback = null) {
		RewardsToShow showRew = new RewardsToShow();
		showRew.crowns = crowns;
		showRew.coins = coins;
		// Setup runs in this callback, so the rewards reach the menu instance that was actually
		// opened.
		VillageManager.Instance.OpenMenu<menu_ShowRewards>( VillageManager.MenuType.Menu_ShowRewards, delegate(menu_ShowRewards menu) {
			   menu.Setup(showRew,endCallback);
			});
	}
	
	public static void ShowRewards(ServerObj_Response resp, Action<bool> endCallback = null) {
		RewardsToShow showRew = new RewardsToShow();
		if(resp.curAdded != null) {
			foreach(currAddedObj cur in resp.curAdded) {
				// Type 1 adds to crowns and type 2 to coins; any other type is skipped, and
				// repeated entries sum.
				if(cur.currencyType == 1) {
					showRew.crowns += cur.amount;
				} else if(cur.currencyType == 2) {
					showRew.coins += cur.amount;
				}
			}
		}
		if(resp.itemsAdded != null) {
			showRew.items.AddRange(resp.itemsAdded);
		}
		if(resp.unitsAdded != null) {
			// Only the dictionary values are kept; the keys are dropped.
			showRew.units.AddRange(resp.unitsAdded.Values);
		}
		// A zero or negative count leaves lootTokens at its default.
		if(resp.lootTokensAdded > 0) {
			showRew.lootTokens = resp.lootTokensAdded;
		}
		

		VillageManager.Instance.OpenMenu<menu_ShowRewards>( VillageManager.MenuType.Menu_ShowRewards, delegate(menu_ShowRewards menu) {
			   menu.Setup(showRew,endCallback);
			});
	}
	
	private void Setup(RewardsToShow rts, Action<bool> endCallback = null) {
		// Hiding first means the sequence starts from a blank menu.
		HideAllElements();
		StartCoroutine(ShowRewardSequence(rts, endCallback));
	}
	
	private partial class RewardsToShow {
		public RewardsToShow() {
			// Creating both lists here lets the response path call AddRange without null checks.
			items = new List<itemsAddedObj>();
			units = new List<unitDataObj>();
		}
	}
	
	private void HideAllElements() {
		flySpriteAnchorCoin.gameObject.SetActive(false);
		flySpriteAnchorCrown.gameObject.SetActive(false);
		flySpriteAnchorStamina.gameObject.SetActive(false);
		m_RewardIcon.gameObject.SetActive(false);
		m_HeroPieceIcon.gameObject.SetActive(false);
		m_HeroPieceObject.gameObject.SetActive(false);
		m_BGBlack.gameObject.SetActive(false);
	}
}
