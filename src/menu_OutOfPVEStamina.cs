/*
 * Shows the player's current and maximum stamina, a progress bar, a refill countdown and a button
 * that buys a stamina refill from the store with in-game currency. Setup loads the store item and
 * shows its cost, and it must run before the buy button is used, since Button_BuyEnergy returns
 * early while m_StoreObj is null. Update polls the stamina manager about once a second through an
 * accumulated timer and moves the bar toward its target each frame. A successful server purchase
 * plays effects, refreshes the display and closes the menu after a delay.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public partial class menu_OutOfPVEStamina : GameMenu, IGameMenu {

	public void Setup() {
		m_StoreObj = DB.StoreDB.GetStoreItem(staminaStoreItemID);
		m_TxtStamAmount.text = "x" + m_StoreObj.descQuantity;

		DB.CraftingDB.CraftCosts costs = DB.StoreDB.CalculateCraftCosts(m_StoreObj);
		DB.StoreDB.DisplayCost(costs, null, m_TxtCost);
		UpdateDisplay(false);
		barFillTarget = Mathf.Clamp(currStam / maxStam, 0f, 1f);
		m_ProgressBar.fillAmount = barFillTarget;
	}

	public menu_OutOfPVEStamina() {
		// Starting the timer at 1 makes the check in the first Update pass at once, so the display
		// refreshes on the first frame rather than a second later.
		updateCheck = 1f;
	}

	private void Update() {
		updateCheck += Time.deltaTime;
		// Time is summed across frames: at 60 fps each frame adds about 0.0167, so a refresh
		// happens roughly every 60 frames.
		if(updateCheck >= 1f) {
			UpdateDisplay(true);
			updateCheck = 0f;
		}

		// The animated fill only moves upward; if the target drops below the current value, the
		// bar stays put until UpdateDisplay(false) snaps it.
		if (barFillCurrent < barFillTarget) {
			// The step scales with frame time: if barFillSpeed were 0.5 and deltaTime 0.02, each
			// frame would add 0.01.
			barFillCurrent = Mathf.Clamp(barFillCurrent + Time.deltaTime * barFillSpeed, 0f, 1f);
		}
		m_ProgressBar.fillAmount = barFillCurrent;
	}

	private IEnumerator StartClose()
	{
		yield return new WaitForSeconds(closeTimeAfterBuy);
		CloseMenu();
		yield return null;
	}

	public void Button_BuyEnergy() {
		if (m_StoreObj == null)
			return;

		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		// The item must have a crafting ID or a name ID to be bought this way; otherwise only an
		// error is logged.
		if (m_StoreObj.craftingID > 0 || !string.IsNullOrEmpty(m_StoreObj.mpNameID))
		{
			DB.CraftingDB.CraftCosts costs = DB.StoreDB.CalculateCraftCosts(m_StoreObj);
			if(DB.StoreDB.CanAfford(costs)) 
			{
				// The button is disabled and greyed before the request goes out, so further taps
				// cannot send another purchase while this one is pending.
				m_RefillButton.interactable = false;
				m_RefillButtonDesaturator.SetGreyscaled(true);
				ServerManager.Instance.SendMSG_storeNonIAPPurchase(m_StoreObj.id, "OutOfStaminaMenu", delegate(ServerObjects.ServerObj_Response resp){
					if (resp.success) {
						Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_character_rankup_shine");
						m_BuyAnimation.Stop(true);
						m_BuyAnimation.Play(true);
						UpdateDisplay(true);
						SpriteFlyer.CreateStaminaFlyingSprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, m_StamFlySpawn, m_RtransFlyTarget, 15);
						// The menu closes after closeTimeAfterBuy seconds, which leaves time for
						// the animation and flying sprites to play.
						StartCoroutine(StartClose());
					}
				});
			}
		}
		else
		{
			Debug.LogError("[out of PVE stamina menu] no crafting ID found for storeItem: " + staminaStoreItemID);
		}
	}

	private void UpdateDisplay(bool animateFill) {
		currStam = Singleton<StaminaManager>.Instance.GetStamina();
		maxStam = Singleton<StaminaManager>.Instance.GetStaminaMax();
		m_TxtCurrentStam.text = Mathf.Floor(currStam) + "/" + Mathf.Floor(maxStam);
		
		// Fill is the stamina ratio clamped to 0..1: 45 of 50 gives 0.9, and 60 of 50 gives 1.
		float amt = Mathf.Clamp(currStam / maxStam, 0f, 1f);
		barFillTarget = amt;
		if (!animateFill)
			barFillCurrent = amt;
		
		// A full bar replaces the countdown with the full-energy text and disables the refill
		// button; the else branch leaves the button's state as it was.
		if(barFillTarget >= 1f){
			m_TxtRefillTime.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_OutOfStamina_EnergyFull.ToUpper();
			m_RefillButton.interactable = false;
			m_RefillButtonDesaturator.SetGreyscaled(true);
		}else{
			m_TxtRefillTime.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_OutOfStamina_FillsIn.ToUpper() + " <color=#00CCFF>" + TimeStringConverter.SecToString((int)Singleton<StaminaManager>.Instance.GetSecondsUntilFullStam(), TimeStringConverter.timeFormat.dayHourMinSec_Letters)+"</color>";
		}
	}

	public void ChangeTopConfig() {
		if(VillageManager.Instance!=null){
		}
	}
}
