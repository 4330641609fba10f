/*
 * Shows one pet's details, stats and action buttons for a character, or a placeholder layout when
 * no pet is given, and sends equip, unequip, upgrade and sell actions to the server. Setup picks
 * the pet or no-pet layout and zooms the panel in, and pet and currency events rerun Setup so the
 * panel follows changes. Upgrades are applied locally one press at a time, counted in
 * m_NumUpgrades, and sent as one batched request by FinishUpgrades. Confirmed sells credit
 * currency locally and queue pet IDs in m_PetsToSell, which are sent to the server only in
 * OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using Facebook.MiniJSON;
using Spine.Unity;

public partial class submenu_PetInfo : MonoBehaviour {
	public GameObject tutorialTargetUpgrade
	{
		get
		{
			return m_TutorialTargetUpgrade;
		}
	}

	public GameObject tutorialTargetEquip
	{
		get
		{
			return m_TutorialTargetEquip;
		}
	}

	/// <summary>
	/// Finds the parent collection menu and wires each button once; null entries in
	/// m_HidePanelButtons are skipped.
	/// </summary>
	private void Awake(){
		m_HeroCollectionMenu = this.GetComponentInParent<menu_HeroCollections>();
		m_UpgradeButton.onClick.AddListener(OnUpgradeButtonPressed);
		m_EquipButton.onClick.AddListener(OnEquipButtonPressed);
		m_UnequipButton.onClick.AddListener(OnUnequipButtonPressed);
		m_SellButton.onClick.AddListener(OnSellButtonPressed);
		foreach(Button button in m_HidePanelButtons)
		{
			if(button != null)
				button.onClick.AddListener(OnHideButtonPressed);
		}
	}

	/// <summary>
	/// These subscriptions are removed in OnDisable, so a disabled panel stops rebuilding itself on
	/// pet or currency changes.
	/// </summary>
	private void OnEnable() {
		PetManager.OnAnyUpdate += OnPetsUpdated;
		CurrencyManager.OnCurrencyUpdate += OnCurrencyUpdated;

	}

	private void OnDisable() {
		PetManager.OnAnyUpdate -= OnPetsUpdated;
		CurrencyManager.OnCurrencyUpdate -= OnCurrencyUpdated;

		// Stops any pending Invoke calls on this component before the panel zooms out.
		CancelInvoke();
		HidePanel();
	}

	private void OnDestroy(){
		// Pets sold while the panel existed go to the server in one request here; the input
		// blocker stays on until the reply arrives.
		if(m_PetsToSell != null && m_PetsToSell.Count > 0){
			Singleton<LoadingManager>.Instance.EnableInputBlocker();
			ServerManager.Instance.SendMSG_villageSellPet(m_PetsToSell, resp =>{
				Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_pets_sell");
				Singleton<LoadingManager>.Instance.DisableInputBlocker();
			});
		}
		// Any upgrades still counted are flushed after the sell request.
		FinishUpgrades();
		HidePanel();
	}

	public void Setup(Pet pet, Character character){
		// Pending upgrades belong to the current m_Pet, so they are flushed before it is cleared
		// or replaced by a different pet. Rerunning Setup with the same pet, as the event handlers
		// do, keeps the count growing.
		if(pet == null || (m_Pet != null && m_Pet.petID != pet.petID))
			FinishUpgrades();

		m_Pet = pet;
		m_Character = character;

		if(m_Pet != null)
			SetupWithPet();
		else
			SetupWithoutPet();

		ShowPanel();
	}

	/// <summary>
	/// True only for IDs queued in this panel and not yet sent; a null or empty list gives false.
	/// </summary>
	public bool IsPetSold(int id){
		return m_PetsToSell != null && m_PetsToSell.Count > 0 && m_PetsToSell.Contains(id);
	}

	public void OnMassSellActivated(bool active){
		m_SellButtonDesaturator.SetGreyscaled(active);
	}

	public Pet GetPet(){
		return m_Pet;
	}

	public void OnMassSellConfirmed(){
		SetupWithoutPet();
		HidePanel();
	}

	/// <summary>
	/// The hero model is shown again unless the skill popup and its parent are both active, so it
	/// stays hidden behind that popup.
	/// </summary>
	public void HidePanel(){
		ZoopAnimation.StartZoop(gameObject, false);
		if(!m_SkillPopupReference.gameObject.activeSelf || !m_SkillPopupReference.transform.parent.gameObject.activeSelf)
			VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(true);
	}

	private void SetupWithPet(){
		m_PetInfoContainer.SetActive(true);
		m_NoPetInfoContainer.SetActive(false);

		SetupBasicInfoWithPet();
		SetupStatsWithPet();
		SetupButtonsWithPet();

		m_EquippedHeroContainer.SetActive(m_Pet.equippedTo != null);
		if(m_Pet.equippedTo != null)
			m_EquippedHeroText.text = m_Pet.equippedTo.localizedDisplayName + " " + m_Pet.equippedTo.localizedName;
	}

	/// <summary>
	/// Replaces any previous model under m_PetAnimationParent with a fresh instance of the pet's
	/// prefab, raised by prefabYOffset. The static image is set and then hidden, so the model is
	/// what shows.
	/// </summary>
	private void SetupBasicInfoWithPet(){
		m_PetNameText.text = m_Pet.localizedName.ToUpper();
		m_PetImage.SetSprite(m_Pet.image);
		m_PetImage.gameObject.SetActive(true);
		GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(m_Pet.prefab);
		foreach(Transform child in m_PetAnimationParent)
		{
			// Destroy is deferred to the end of the frame, so the old model briefly coexists with
			// the new instance.
			Destroy(child.gameObject);
		}
		GameObject newPet = GameObject.Instantiate(prefab);
		newPet.transform.SetParent(m_PetAnimationParent);
		newPet.transform.localScale = Vector3.one;
		newPet.transform.localPosition = new Vector3(0, m_Pet.prefabYOffset, 0);
		newPet.transform.rotation = Quaternion.identity;
		m_PetImage.gameObject.SetActive(false);
		m_PassiveDescriptionText.text = m_Pet.staticSkill.localizedDescription;
		m_RarityText.text = m_Pet.localizedRarity.ToUpper();
		m_RarityText.color = m_Pet.rarityColor;
		// The sprite name is built from the rarity number; for example, a rarity number of 3 gives
		// "Gem_Big_03".
		m_RarityGem.SetSprite("Gem_Big_0" + GSCharacter.rarityNumberForName(m_Pet.rarity));
		// The level is shown against a fixed cap of 60, the same cap SetupUpgradeButtonWithPet
		// uses to choose the maxed text.
		m_LevelText.text = m_Pet.level.ToString() + "/60";
	}

	private void SetupStatsWithPet(){
		// Up to three bars are filled in order, and bars past the pet's stat count are hidden. For
		// example, a pet with two stats hides m_Stat3. Any stats past the third are not shown.
		List<submenu_PetInfoStatBar> statBars = new List<submenu_PetInfoStatBar>{m_Stat1, m_Stat2, m_Stat3};
		for(int i = 0; i < 3; i++){
			submenu_PetInfoStatBar statBar = statBars[i];
			if(i < m_Pet.stats.Count)
				statBar.Setup(m_Pet, m_Pet.stats[i]);
			else
				statBar.gameObject.SetActive(false);
		}
	}

	private void SetupButtonsWithPet(){
		// Equipped pets get the upgrade and unequip buttons. Unequipped pets get equip and sell
		// with the sell price shown. The equip button is set up in both cases.
		bool equipped = m_Pet.equippedTo != null;
		m_EquipButtonParent.SetActive(!equipped);
		m_SellButtonParent.SetActive(!equipped);
		m_SellButtonDesaturator.SetGreyscaled(equipped);
		m_UpgradeButtonParent.SetActive(equipped);
		m_UnequipButtonParent.SetActive(equipped);
		m_UpgradeCostObject.SetActive(equipped);

		if(equipped)
			SetupUpgradeButtonWithPet();
		else
			m_SellPriceText.text = LocUtil.Localize("TXT_UI_HeroCollection_SellPet_Cost", m_Pet.sellPrice.ToString("N0"));
		SetupEquipButtonWithPet();

		m_ContextualTooltip.Setup(m_Pet.staticSkill);
	}

	private void SetupUpgradeButtonWithPet(){
		// A pet can be upgraded only while it is below its hero's level. For example, pet 10 with
		// hero 12 shows the cost. Pet 12 with hero 12 shows the at-hero-level text, and a pet at
		// 60 or above shows the maxed text.
		if(m_Pet.equippedTo != null && m_Pet.level < m_Pet.equippedTo.level){
			m_UpgradeCostText.text = m_Pet.upgradeCost.ToString("N0");
			bool hasEnoughCoins = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, m_Pet.upgradeCost);
			m_UpgradeCostText.gameObject.SetActive(true);
			// A lack of coins only tints the cost text; the button stays enabled, and
			// OnUpgradeButtonPressed checks resources again.
			UITintable.SetBaseColor(m_UpgradeCostText, hasEnoughCoins ? Color.white : ColorConstants.outOfResources);
			UIDesaturater.SetDesaturated(m_UpgradeButton.gameObject, false);
			m_UpgradeCoinImage.gameObject.SetActive(true);
			m_UpgradeFullText.gameObject.SetActive(false);
			// m_Upgradable gates OnUpgradeButtonPressed, so it must match the branch shown here.
			m_Upgradable = true;
			m_FX_UpgradeButton.SetActive(true);
		}else{
			if(m_Pet.level < 60)
				LocUtil.AssignText(m_UpgradeFullText, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Pets_AtHeroLvl.ToUpper());
			else
				LocUtil.AssignText(m_UpgradeFullText, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Pets_Maxed.ToUpper());

			m_UpgradeCostText.gameObject.SetActive(false);
			m_UpgradeCoinImage.gameObject.SetActive(false);
			m_UpgradeFullText.gameObject.SetActive(true);
			m_Upgradable = false;
			UIDesaturater.SetDesaturated(m_UpgradeButton.gameObject, true);
			m_FX_UpgradeButton.SetActive(false);
		}
	}

	private void SetupEquipButtonWithPet(){
		// Equipping is blocked when the pet's level exceeds the character's. Disabling the Button
		// component stops its clicks as well as greying it.
		if(m_Pet.level > m_Character.level){
			m_EquipButton.enabled = false;
			m_EquipButtonGreyscaler.SetGreyscaled(true);
			m_CoinImage.SetActive(false);
			m_EquipCostText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Pets_HeroLevelTooLow;
			m_EquipCostText.color = ColorConstants.invalidRed;
		}else{
			m_EquipButton.enabled = true;
			m_EquipButtonGreyscaler.SetGreyscaled(false);
			// The cost comes from GSPetCosts by timesEquipped. The colour check uses that lookup
			// even on a first equip, which is displayed as free.
			m_EquipCostText.color = (BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, GSPetCosts.ByTimesEquipped(m_Pet.timesEquipped).cost) ? Color.white : ColorConstants.invalidRed);
			if(m_Pet.timesEquipped > 0){
				m_EquipCostText.text = GSPetCosts.ByTimesEquipped(m_Pet.timesEquipped).cost.ToString();
				m_CoinImage.SetActive(true);
			}else{
				m_EquipCostText.text = LocUtil.Localize("TXT_Equip_Free");
				m_CoinImage.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Placeholder layout: three zero-value bars of fixed stat types, level 1/60, a sell price of
	/// 0, and equip and sell greyed out.
	/// </summary>
	private void SetupWithoutPet(){
		m_PetInfoContainer.SetActive(false);
		m_NoPetInfoContainer.SetActive(true);

		m_PassiveDescriptionText.text = LocUtil.Localize("TXT_UI_PetMenu_PetBonuses");
		m_Stat1.gameObject.SetActive(true);
		m_Stat2.gameObject.SetActive(true);
		m_Stat3.gameObject.SetActive(true);
		m_Stat1.Setup(null, new Pet.Stat(null, PetStatSlot.Primary, PetStatType.Attack));
		m_Stat2.Setup(null, new Pet.Stat(null, PetStatSlot.Secondary, PetStatType.Defense));
		m_Stat3.Setup(null, new Pet.Stat(null, PetStatSlot.Tertiary, PetStatType.Skill));

		m_LevelText.text = "1/60";

		m_EquipButtonParent.SetActive(true);
		m_SellButtonParent.SetActive(true);
		m_UnequipButtonParent.SetActive(false);
		m_UpgradeButtonParent.SetActive(false);

		m_SellPriceText.text = LocUtil.Localize("TXT_UI_HeroCollection_SellPet_Cost", 0.ToString());
		m_EquipButtonGreyscaler.SetGreyscaled(true);
		m_SellButtonDesaturator.SetGreyscaled(true);
	}

	/// <summary>
	/// Hides the hero model while the panel is shown; HidePanel restores it.
	/// </summary>
	private void ShowPanel(){
		VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(false);
		ZoopAnimation.StartZoop(gameObject, true);
	}

	/// <summary>
	/// Sends all counted levels in one request and blocks input until the reply arrives. petID is
	/// read when the request is sent. The reply reports the level count to QuestManager, then runs
	/// any unequip requested meanwhile, so the unequip always follows the upgrade.
	/// </summary>
	private void FinishUpgrades(){
		if(m_NumUpgrades > 0){
			Singleton<LoadingManager>.Instance.EnableInputBlocker();
			var upgradeCount = m_NumUpgrades;
			// The count resets before the request, so a second FinishUpgrades before the
			// reply does not resend the same count.
			m_NumUpgrades = 0;
			ServerManager.Instance.SendMSG_villageUpgradePet(m_Pet.petID, upgradeCount, resp => {
				Singleton<LoadingManager>.Instance.DisableInputBlocker();
				if(resp != null && resp.petUpgraded != null)
					QuestManager.Instance.OnPetUpgraded(resp.petUpgraded, upgradeCount);
				if(m_UnequipPending){
					m_UnequipPending = false;
					UnequipPet();
				}
			});
		}
	}

	/// <summary>
	/// Any currency change rebuilds the panel so costs, tints and upgrade state match the new
	/// balance.
	/// </summary>
	private void OnCurrencyUpdated(long crownChange, long coinChange, string source){
		if(m_Pet != null){
			Setup(m_Pet, m_Character);
		}
	}

	private void OnPetsUpdated(List<Pet> pets, string source){
		// Refreshes only while the shown pet is still among the user's pets. m_Pet is swapped for
		// the updated instance from the event, so later edits change that object.
		if(m_Pet != null && BlitzHelper.currentUser.pets.ContainsKey(m_Pet.petID)){
			foreach(Pet pt in pets){
				if(pt.petID == m_Pet.petID)
					m_Pet = pt;
			}
			Setup(m_Pet, m_Character);
		}
	}

	private void OnHideButtonPressed(){
		HidePanel();
	}

	/// <summary>
	/// With more than two pets equipped on the character, the first press only opens a tooltip and
	/// records it in prefs. Later presses unequip the character's activePet on the server and equip
	/// this pet in the reply.
	/// </summary>
	private void OnEquipButtonPressed(){
		if(m_Pet == null)
			return;

		if(BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, GSPetCosts.ByTimesEquipped(m_Pet.timesEquipped).cost, true)){
			Pet[] equippedPets = m_Character.GetAllEquippedPets();
			if(equippedPets.Length > 2){
				bool firstTime = BlitzPlayerPrefs.GetInt("EquipPetReplacement", 0) == 0;
				if(firstTime){
					Tooltip.Get().OpenTooltip("ReplaceEquippedPet");
					BlitzPlayerPrefs.SetInt("EquipPetReplacement", 1);
				}else{
					Pet replacedPet = m_Character.activePet;
					Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
					ServerManager.Instance.SendMSG_villageUnequipPet(replacedPet.petID, replacedPet.unitID, ret => {
						Singleton<LoadingManager>.Instance.HideSmallLoad();
						EquipPet();
						m_PetMenu.OnPetUnequipped(replacedPet);
						PetManager.UnequipPet(replacedPet, "PetInfo");
						PetManager.DeactivatePet(replacedPet, "PetInfo");
					});
				}
			}else{
				EquipPet();
			}
		}
	}

	/// <summary>
	/// Local state and both menus change at once. The server reply stores the new timesEquipped on
	/// m_Pet and in the user's pet dictionary, so the next equip cost uses it, and then sends the
	/// activate message.
	/// </summary>
	private void EquipPet(){
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		Singleton<LoadingManager>.Instance.EnableInputBlocker();

		m_Pet.unitID = m_Character.unitID;

		PetManager.ActivatePet(m_Pet, "PetInfo");
		PetManager.EquipPet(m_Pet, "PetInfo");

		m_PetMenu.OnPetEquipped(m_Pet);
		m_HeroCollectionMenu.OnPetEquipped(m_Pet);

		ServerManager.Instance.SendMSG_villageEquipPet(m_Pet.petID, m_Character.unitID, resp => {
			m_Pet.timesEquipped = resp.equips;
			BlitzHelper.currentUser.pets[m_Pet.petID].timesEquipped = resp.equips;
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_pets_equip");
			Singleton<LoadingManager>.Instance.DisableInputBlocker();
			m_PetAnimator.SetTrigger("DelayPulse");
			m_HeroMenu.ResetMenuState();
			ServerManager.Instance.SendMSG_villageActivatePet(m_Pet.petID, m_Character.unitID);
		});
	}

	private void OnSellButtonPressed(){
		if(m_Pet == null)
			return;

		// Selling is refused with a tooltip while mass sell is active in the pets menu.
		if(!m_PetMenu.MassSellIsActive()){
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			PopupManager.Instance().NewConfirmationPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_SellPetPopup_Title.ToUpper(),
			string.Format(I2.Loc.ScriptLocalization.TXT_SCRIPTS_SellPetPopup_Description, 
			m_Pet.level, m_Pet.localizedRarity, m_Pet.localizedName),
			I2.Loc.ScriptLocalization.TXT_SCRIPTS_Pets_Sell.ToUpper(),
			I2.Loc.ScriptLocalization.TXT_UI_Generic_Cancel.ToUpper(), () => {
				// The pet ID is only queued here; OnDestroy sends the queue. Currency entry 2 is
				// credited locally in the meantime.
				m_PetsToSell.Add(m_Pet.petID);
				Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_pets_sell");
				Dictionary<int, long> newCurrency = new Dictionary<int, long>(BlitzHelper.currentUser.currency);
				newCurrency[2] += (int)m_Pet.sellPrice;
				CurrencyManager.updateCurrency(newCurrency, "sell pets fake");
				// m_PetMenu is looked up lazily if it is unset.
				if(m_PetMenu == null)
					m_PetMenu = GameObject.FindObjectOfType<submenu_Pets>();
				if(m_PetMenu != null)
					m_PetMenu.OnPetSold(m_Pet);
				HidePanel();
			}, null, ColorConstants.buttonYellow, ColorConstants.buttonRed);
		}else{
			Tooltip.Get().OpenTooltip("CantSellPet_MassSell");
		}
	}

	private void OnUpgradeButtonPressed(){
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		// Each affordable press deducts upgradeCost from currency entry 2, raises the level by one
		// locally and adds to m_NumUpgrades, without contacting the server. A press that can't
		// upgrade flushes the batch instead.
		if(m_Upgradable && BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, m_Pet.upgradeCost, true)){
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_skill_upgrade");
			m_PetUpgradeAnimationSequence.Play();
			if(IntroTutorialManager.isTutorial)
				IntroTutorialManager.tutorialStepPetUpgraded = true;

			Dictionary<int, long> newCurrency = new Dictionary<int, long>(BlitzHelper.currentUser.currency);
			newCurrency[2] -= m_Pet.upgradeCost;
			CurrencyManager.updateCurrency(newCurrency, "upgrading pets");
			m_Pet.level++;
			PetManager.UpgradePet(m_Pet, "HeroMenu");
			m_NumUpgrades++;
		}else{
			FinishUpgrades();
		}
	}

	private void OnUnequipButtonPressed(){
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		// The input blocker turned on here is turned off in the unequip reply.
		Singleton<LoadingManager>.Instance.EnableInputBlocker();

		// With upgrades pending, the unequip waits: m_UnequipPending makes the FinishUpgrades
		// reply call UnequipPet.
		if(m_NumUpgrades > 0){
			m_UnequipPending = true;
			FinishUpgrades();
		}else{
			UnequipPet();
		}
	}

	private void UnequipPet(){
		// unitID is cleared locally before the request; the unequip message sends the previous unit.
		var equippedUnitID = m_Pet.unitID;
		m_Pet.unitID = 0;
		m_Pet.active = false;
		m_HeroCollectionMenu.OnPetUnequipped(m_Pet);
		m_PetMenu.OnPetUnequipped(m_Pet);
		ServerManager.Instance.SendMSG_villageUnequipPet(m_Pet.petID, equippedUnitID, resp => {
			// When the reply carries pets, the whole user pet dictionary is replaced.
			if(resp.pets != null)
				BlitzHelper.currentUser.pets = resp.pets;
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_pets_unequip");
			Singleton<LoadingManager>.Instance.DisableInputBlocker();

			m_HeroMenu.ResetMenuState();
		});
		// Switches to the no-pet layout; m_NumUpgrades is already 0 here, so the flush in Setup
		// sends nothing.
		Setup(null, m_Character);
	}

	public void OpenContextualTooltip(){
		m_ContextualTooltip.DisplayTooltipsSimultaneously();
	}
}
