/*
 * Drives one side-quest slot in the side-quest menu. Initialize chooses which of five panels to
 * show (empty, in progress, failed, reward ready or level-locked) from the player's level and the
 * quest's collected, won and complete flags, and shows it through SetState. While a quest is in
 * progress, Update recomputes the remaining seconds every frame, fills the progress bar and
 * refreshes the gold hurry cost. When time runs out, it stops ticking and asks the server to
 * complete the quest. The button handlers play a click sound and pass the quest, its ID or the
 * slot number to callbacks held by the owning menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using I2.Loc;


public partial class SideQuestFrame : MonoBehaviour {

	public void Initialize(UserSideQuest userSideQuest, menu_SideQuests cont) {
		m_Controller = cont;
		currentUserSideQuest = userSideQuest;
		for (int i = 0; i < m_EventBanners.Count && i < m_EventTexts.Count; i++) {
			m_EventBanners[i].SetActive(false);
			m_EventTexts[i].gameObject.SetActive(false);
		}
		// The slot index is zero-based but the feature key is one-based, so slotNumber 0 looks up
		// "side quest slot 1".
		int levelNeeded = GSLevelUnlock.ByFeature ("side quest slot " + (slotNumber+1));

		// The level check runs before any quest flag, so a slot below the unlock level shows as
		// locked even when it holds a quest.
		if (BlitzHelper.currentUser.GetLevel () < levelNeeded) {
			SetState (false, false, false, false, true);
			LocUtil.AssignText (levelUnlockText, ScriptLocalization.TXT_UI_Generic_Level.ToUpper() + " " + levelNeeded + "\n" + ScriptLocalization.TXT_UI_Generic_Required.ToUpper());
			background.SetActive (false);
		} else {
			if (userSideQuest == null) {
				SetState (true, false, false, false, false);
				background.SetActive (false);
			} else {
				// A quest whose reward is already collected shows the empty panel, so a new quest
				// can be picked for the slot.
				if (userSideQuest.collected == 1) {
					SetState (true, false, false, false, false);
					background.SetActive (false);
				} else { 
					if (userSideQuest.won == 0 && userSideQuest.complete == 0) {
						// in progress
						SetState (false, true, false, false, false);

						DB.SideQuestDB.SideQuest sqdb = DB.SideQuestDB.GetSideQuestById (userSideQuest.sideQuestID);
						// The database duration is multiplied by 3600, so a value of 2 gives 7200
						// seconds. UpdateTimeRemaining divides by this value later.
						duration = sqdb.duration * 60f * 60f;
						// load progress background image
						string areaName = sqdb.area.Replace (" ", string.Empty);
						backgroundImage.SetSprite (GetBackground (areaName));
						background.SetActive (true);

						questTitleText.text = sqdb.localizedName;

						secondsRemaining = userSideQuest.endTS - DBTimeHelper.GetCurrentDBTimestamp ();

						// With 1800 of 7200 seconds left, the bar is 1 - 0.25 = 0.75 full.
						progressBarImage.fillAmount = 1.0f - (secondsRemaining / duration);

						// This turns per-frame ticking back on. UpdateTimeRemaining turns it off
						// once the quest's time has run out.
						stopUpdate = false;

						SetCostText ();
						SetInProgressHeroes ();
					} else if (userSideQuest.complete == 1 && userSideQuest.won == 0) {
						// failed
						DB.SideQuestDB.SideQuest sqdb = DB.SideQuestDB.GetSideQuestById (userSideQuest.sideQuestID);
						SetState (false, false, true, false, false);

						// load progress background image
						string areaName = sqdb.area.Replace (" ", string.Empty);
						backgroundImage.SetSprite (GetBackground (areaName));
						background.SetActive (true);

						secondsRemaining = 0;

					} else if (userSideQuest.complete == 1 && userSideQuest.won == 1) {
						// reward
						SetState (false, false, false, true, false);
						background.SetActive (false);
						SetDifficultyChest ();
						secondsRemaining = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// Every banner is hidden first. Only the in-progress and ready states can turn the banners
	/// back on, so the other states never show them.
	/// </summary>
	public void SetState(bool _empty, bool _inprogress, bool _failed, bool _ready, bool _locked){

		for (int i = 0; i < m_EventBanners.Count && i < m_EventTexts.Count; i++) {
			m_EventBanners[i].SetActive(false);
			m_EventTexts[i].gameObject.SetActive(false);
		}

		if (empty != null) {
			empty.SetActive (_empty);
		}

		if (inProgress != null) {
			if(_inprogress) {
				// The in-progress panel is shown with an animation instead of a plain
				// SetActive(true).
				ZoopAnimation.StartZoop(inProgress);
			
				List<ExpEvent> events = GSExpEvent.GetSchedulablesForCurrentDate();
				foreach (ExpEvent schedulable in events)
				{
					// In progress, any event scheduled for today whose quest XP multiplier is not
					// 1 shows the banner, whether or not its period is running.
					if(!Core.Util.Approximately(schedulable.QuestXP, 1.0f))
					{
						// The loop stops at the shorter list, and every banner gets the same
						// multiplier text.
						for (int i = 0; i < m_EventBanners.Count && i < m_EventTexts.Count; i++) {
							m_EventBanners[i].SetActive(true);
							m_EventTexts[i].gameObject.SetActive(true);
							m_EventTexts[i].text = LocUtil.Localize("TXT_UI_ExpEvent_SideQuestBanner", schedulable.QuestXP);
						}
					}
				}
			} else {
				inProgress.SetActive (false);
			}
		}
		if (failed != null) {
			failed.SetActive (_failed);
		}
		if (ready != null) {
			ready.SetActive (_ready);
			if (_ready) {
				List<ExpEvent> events = GSExpEvent.GetSchedulablesForCurrentDate();
				foreach (ExpEvent schedulable in events)
				{
					GSExpEventPeriod currentPeriod = schedulable.CurrentlyRunningPeriod();
					// The ready state also needs a running period. Each event either shows or
					// hides all the banners, so the last event in the list decides what stays
					// visible.
					if(currentPeriod != null && !Core.Util.Approximately(schedulable.QuestXP, 1.0f)) {
						for (int i = 0; i < m_EventBanners.Count && i < m_EventTexts.Count; i++) {
							m_EventBanners [i].SetActive (true);
							m_EventTexts [i].gameObject.SetActive (true);
							m_EventTexts [i].text = LocUtil.Localize ("TXT_UI_ExpEvent_SideQuestBanner", schedulable.QuestXP);
						}
					} else {
						for (int i = 0; i < m_EventBanners.Count && i < m_EventTexts.Count; i++) {
							m_EventBanners [i].SetActive (false);
							m_EventTexts [i].gameObject.SetActive (false);
						}
					}
				}
			}
		}
		if (locked != null) {
			locked.SetActive (_locked);
		}
	}

	/// <summary>
	/// Returns null when no background is registered for the area.
	/// </summary>
	private string GetBackground(string areaName) {
		if (backgrounds.ContainsKey (areaName)) {
			return backgrounds [areaName];
		} else {
			return null;
		}
	}
	private void SetInProgressHeroes() {
		Debug.Log ("SetinProgressHeroes()", null);
		if (currentUserSideQuest.units != null) {

			Debug.Log ("userSideQuest.units.length = " + currentUserSideQuest.units.Length, null);

			// t keeps the last filled index, and the loop below hides slots t+1 to 5. With an
			// empty units array t stays 0, so slot 0 is left as it was.
			int t = 0;
			for (int i = 0; i < currentUserSideQuest.units.Length; i++) {
				Debug.Log ("inside i = " + i, null);
				
				t = i;

				// Each entry in the quest's units array is used as a key into the current user's
				// units.
				Character character = BlitzHelper.currentUser.units [currentUserSideQuest.units [i]];

				// A missing character is drawn with class ID -1 and power 0 rather than skipped.
				int heroClassID = -1;
				float heroPower = 0; 
				if (character != null) {
					heroClassID = character.classID;
					heroPower = character.power;
				} else {
					Debug.Log ("Character not found! SetInProgressHeroes()", null);
				}
				slotHero[i].gameObject.SetActive(true);
				slotHero[i].SimpleSetUp (heroClassID, heroPower, 0);

				// remove power image.
				slotHero[i].m_HeroPower.transform.parent.gameObject.SetActive(false);

			}

			for (int i = (t+1); i < 6; i++) {
				slotHero [i].gameObject.SetActive (false);
			}

		} else {
			print ("userSideQuest units is null!");
		}
	}


	private void UpdateTimeRemaining () {

		if (currentUserSideQuest == null) {
			return;
		}

		// This uses the same remaining-time formula and fill formula as Initialize, applied every
		// frame.
		secondsRemaining = currentUserSideQuest.endTS - DBTimeHelper.GetCurrentDBTimestamp ();

		progressBarImage.fillAmount = 1.0f - (secondsRemaining / duration);

		if (secondsRemaining > 0) {
			
			// The cast drops the fractional second before formatting.
			timeLeftText.text = TimeStringConverter.SecToString (
				(int)secondsRemaining,
				TimeStringConverter.timeFormat.dayHourMinSec_Letters
			);
			SetCostText ();

		} else {
			// Ticking stops before the request is sent, so the completion message goes out once
			// and not on every frame.
			stopUpdate = true;
			ServerManager.Instance.SendMSG_completeSideQuest (currentUserSideQuest.ID, (ServerObjects.ServerObj_Response resp) => {
				if (resp != null) {
					if (resp.success) {
						Debug.Log ("Success completequest!", null);
						if (progressCb != null) {
							progressCb (true, true);
						}

						if (resp.sideQuests != null) {					
							// Analytics receives the quest from the response whose ID matches this
							// slot's quest, or null if none matches.
							Singleton<AnalyticsManager>.Instance.DoSideQuestEnd(resp.sideQuests.FirstOrDefault(x => x.ID == currentUserSideQuest.ID) );
						}
					} else {
						Debug.Log ("ERROR completequest!", null);
					}
				}
			});
		}
	}

	void Update () {
		if (!stopUpdate) {
			UpdateTimeRemaining ();
		}
	}


	public void SpeedUpClicked () {
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		if (speedUpButtonCb != null) {
				// The gold check uses the cost truncated to int, while the button text shows it
				// rounded up.
				if (!BlitzHelper.currentUser.UserHasResources (LocalUser.UserResoureType.gold, (int)cost, true))
					return;

				DB.SideQuestDB.SideQuest sq = DB.SideQuestDB.GetSideQuestById (currentUserSideQuest.sideQuestID);

				// Users with key 192 get a confirmation dialog from the controller, which calls
				// SkipConfirmed on accept. Users without that key skip straight away.
				if (!BlitzHelper.currentUser.HasKey(192)) // 192 skip sidequests
					SkipConfirmed();
				else
					m_Controller.SkipConfirmation(SkipConfirmed, Mathf.CeilToInt(cost));
		}
	}

	public void SkipConfirmed () {
		speedUpButtonCb (currentUserSideQuest.ID);
	}


	public void FailedClicked () {
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		if (failButtonCb != null) {
			failButtonCb (currentUserSideQuest);
		}
	}

	public void PickQuestClicked () {
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		if (pickQuestButtonCb != null) {
			pickQuestButtonCb (slotNumber);
		}
	}

	public void OpenChestClicked () {
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		if (openChestButtonCb != null) {
			// The chest difficulty comes from the menu's per-slot table, indexed by this frame's
			// slot.
			openChestButtonCb (currentUserSideQuest, menu_SideQuests.slotDifficulty [slotNumber]);
		}
	}

	public void RewardChestClicked(){
		DB.SideQuestDB.SideQuest sqdb = DB.SideQuestDB.GetSideQuestById (currentUserSideQuest.sideQuestID);

		menu_SideQuests.RewardChestClicked (sqdb);
	}

	public void SetCostText() {
		// A non-negative tutorial cost replaces the computed hurry cost and is not clamped.
		if (tutorialFixedcost >= 0) {
			cost = tutorialFixedcost;
		} else {
			cost = SideQuestManager.sideQuestHurryCost (secondsRemaining);

			// The computed cost is clamped to at least 1, so 0.4 becomes 1.
			if (cost <= 1) {
				cost = 1;
			}
		}
		// The display rounds up, so a cost of 12.2 shows as 13.
		int n = Mathf.CeilToInt (cost);
		speedUpCostText.text = n.ToString ();

		// When the cost exceeds the balance from getCurrency(1), the price text turns the
		// out-of-resources color.
		if (cost > CurrencyManager.getCurrency (1)) {
			Image speedImg = speedUpButton.GetComponent<Image> ();

			speedUpCostText.color = ColorConstants.outOfResources;
		} else {
			Image speedImg = speedUpButton.GetComponent<Image> ();
			speedUpCostText.color = Color.white;
		}
	}

	public void SetDifficultyChest(){
		Debug.Log ("SideQuestFrame " + menu_SideQuests.slotDifficulty [slotNumber], null);
		// Only "Hard" and "Medium" get their own chest sprites. Any other value falls through to
		// the default chest.
		switch (menu_SideQuests.slotDifficulty [slotNumber]) {
		case "Hard":
			chestImage.SetSprite( "Chest_Corbie_Hard");
			break;
		case "Medium":
			chestImage.SetSprite( "Chest_Corbie_Medium");
			break;
		default: 
			chestImage.SetSprite( "Chest_Corbie");
			break;
		}

	}
}
