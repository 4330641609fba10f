/*
 * Drives the hero profile screen: it shows the selected hero's stats, exp bar, rank-up cost and a
 * 3D model, with tabs for stats, gear, skills, talents and pets. Setup and HeroSelected fill the
 * UI from a Character. Update then counts down a short delay, requests the model asynchronously
 * and places it when the request finishes. Exp potions are applied locally at once and batched,
 * and the batch is sent to the server when the exp bar animation ends or the menu is disabled. A
 * rank-up sends a request, and the effects play when the same unit is selected again with a higher
 * rank. Manager events are subscribed the first time Setup runs after enabling, and OnDisable
 * removes them.
 */
using Core;
using DB;
using Spine.Unity;
using DG.Tweening;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;

public partial class menu_HeroCollections : GameMenu, IGameMenu
{
	private static int MAX_LOADED_UNITS = 5;

	/// <summary>
	/// Seconds HeroSelected waits before the model asset is requested, counted down in Update. Each
	/// switch to a different hero resets it, so a load is requested only once a hero has stayed
	/// selected this long.
	/// </summary>
	private static float TIME_UNTIL_MODEL_LOADS = 0.33f;
	/// <summary>
	/// Multiplies the prefab's own local scale in PlaceModel; for example, a scale of 1 becomes
	/// 1.5.
	/// </summary>
	private static float CHARACTER_MODEL_SCALE = 1.5f;

	/// <summary>
	/// One entry per tab in m_Tabs. SetMenuState highlights the entry whose index equals the
	/// state's offset from MenuState.PROFILE and dims the others.
	/// </summary>
	[System.Serializable]
	public class HeroCollectionTab
	{
		public Canvas m_Canvas;
		public Image m_Icon;
		public Image m_BG;
		public Text m_Txt;
	}

	/// <summary>
	/// A pending scrolling-text pop-up. Update subtracts frame time from timeTillFire, and when it
	/// reaches zero it spawns the text and removes the entry.
	/// </summary>
	private class TextScrollQueueEvent
	{
		public float timeTillFire;
		public int txtSize;
		public string txt;

		public TextScrollQueueEvent(float timeTillFire, int txtSize, string txt)
		{
			this.timeTillFire = timeTillFire;
			this.txtSize = txtSize;
			this.txt = txt;
		}
	}

	private int m_currentSelectedSkillID = -10;

	/// <summary>
	/// True only while the skills submenu is active and enabled, which SetSubmenusActive controls
	/// through the menu state.
	/// </summary>
	public bool IsSkillMenuOpen()
	{
		return m_submenu_Skills.isActiveAndEnabled;
	}

	public bool IsXPItemMenuOpen()
	{
		return m_ExpItemMenu.isActiveAndEnabled;
	}

	/// <summary>
	/// The last applied tab. HeroSelected reapplies it so the open tab survives a hero switch,
	/// except TALENTS, which falls back to PROFILE.
	/// </summary>
	private MenuState m_currentMenuState = MenuState.PROFILE;
	private List<TextScrollQueueEvent> m_TextScrollQueue = new List<TextScrollQueueEvent>();

	private Dictionary<int, AssetBundleLoadAssetOperation> unitIDModelLoadOps = new Dictionary<int, AssetBundleLoadAssetOperation>();
	private Dictionary<int, GameObject> unitIDModelPrefabs = new Dictionary<int, GameObject>();
	/// <summary>
	/// Positive while the model request is being delayed. At zero or below, Update requests the
	/// model whenever no handle exists.
	/// </summary>
	private float m_LoadingTimer = -1f;

	/// <summary>
	/// Does nothing while the exp bar animates or the post-exp coroutine runs, so a refresh cannot
	/// cut into a level-up display. A forceSelectUnitID above zero picks that unit. Otherwise the
	/// current selection is reselected from the user's units, and with no selection no hero is
	/// chosen here.
	/// </summary>
	public void Setup(bool regenerateIDList = false, int forceSelectUnitID = -10)
	{
		if(m_ExpBar.IsAnimating() || m_LevelUpCoroutine != null)
			return;

		// The sorted list drives next/previous browsing. It is rebuilt only on request or on first
		// use, so a changed affinity filter needs regenerateIDList set to true.
		if(regenerateIDList || m_UnitIDList == null)
			m_UnitIDList = GetSortedUnitIDs();

		if(m_currentMenuState != MenuState.PROFILE)
			HideFx();

		VillageManager.Instance.SetBottomVisible(false);

		// While a rank-up request is outstanding, the small loader stays visible.
		if(!m_WaitingForRankUpResponse)
			LoadingManager.Instance.HideSmallLoad();

		// Reselecting passes the unit from the user's units collection. This lets HeroSelected
		// compare the unit's rank with m_CurrentUnitRank and start the rank-up sequence.
		if(forceSelectUnitID <= 0 && m_SelectedUnit != null)
			HeroSelected(BlitzHelper.currentUser.units[m_SelectedUnit.unitID]);
		else if(forceSelectUnitID > 0)
			HeroSelected(BlitzHelper.currentUser.units[forceSelectUnitID]);

		string eId = "Hero Profile";
		// Each later tutorial runs only from the callback of the one before it, and only when the
		// player level exceeds the unlock level for that feature.
		StoryDB.DoTutorialStoryIfNotDone(eId, () => {
			if(BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("hero level up"))
			{
				StoryDB.DoTutorialStoryIfNotDone("Hero Level Up", () => {
					if(BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("pets"))
					{
						StoryDB.DoTutorialStoryIfNotDone("Hero Profile Pets Unlocked");
					}
				});
			}
		});

		// Event subscriptions happen in MoveAnchor the first time Setup runs after the menu opens;
		// OnDisable removes them and resets the flag.
		if(!m_AnchorMoved)
			MoveAnchor();
	}

	/// <summary>
	/// Sets the overlay to opaque white and fades its alpha to zero over 1.2 seconds with a DOTween
	/// color tween. The object stays active after the fade.
	/// </summary>
	public void StartWhiteFlash()
	{
		m_WhiteFlash.gameObject.SetActive(true);
		m_WhiteFlash.color = new Color(1f, 1f, 1f, 1f);
		m_WhiteFlash.DOColor(new Color(1f, 1f, 1f, 0f), 1.2f);
	}

	public void DisplayRarityTooltip()
	{
	}

	/// <summary>
	/// Makes a character the selected hero and rebuilds the profile UI from it. Rank, exp, level
	/// and skill count are cached after the comparison, so reselecting the same unit after a server
	/// rank-up can detect the increase. The model is destroyed and reloaded only when a different
	/// unit ID is chosen.
	/// </summary>
	public void HeroSelected(Character character)
	{
		if(m_LevelUpCoroutine != null)
		{
			StopCoroutine(m_LevelUpCoroutine);
			m_LevelUpCoroutine = null;
		}

		AlertManager.Unnotify(character.unitID, AlertManager.AlertType.New, AlertManager.AlertCategory.Hero);
		NotificationHandler.SetAssociatedID(gameObject, AlertManager.AlertCategory.Awaken, character.unitID);
		NotificationHandler.SetAssociatedID(gameObject, AlertManager.AlertCategory.GearUpgrade, character.unitID);
		NotificationHandler.SetAssociatedID(gameObject, AlertManager.AlertCategory.Talents, character.unitID);

		// Records where this unit sits in the sorted list for next/previous navigation. If the
		// unit is absent, the old index is kept.
		for(int i = 0; i < m_UnitIDList.Count; i++)
		{
			if (character.unitID == m_UnitIDList[i])
				m_CurrentUnitIDListIndex = i;
		}
		if(selectedHeroAvatar != null)
			Destroy(selectedHeroAvatar.gameObject);

		// True only when the incoming unit has the same ID as the current selection. The flag
		// gates both the rank-up sequence and the model reload below.
		bool changingUnit = false;
		if(m_SelectedUnit != null)
		{
			if(m_SelectedUnit.unitID == character.unitID)
				changingUnit = true;
		}

		m_FxRankupAura.SetActive(false);
		m_FxRankupButton.SetActive(false);
		m_FxOutroRankup.gameObject.SetActive(false);
		m_SelectedUnitRankUpAvailable = false;

		m_BottomBar.Setup(character);

		// m_CurrentUnitRank still holds the previous rank here and is overwritten below. For
		// example, a cached rank of 2 and an incoming rank of 3 start the sequence.
		if(changingUnit && character.rank > m_CurrentUnitRank)
			StartCoroutine(RankUpSequence(character));

		txtLvl.text = ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + character.level;
		m_ExpBar.ShowExp(character, 0);
		m_SelectedUnit = character;
		m_CurrentUnitExp = m_SelectedUnit.displayExp;
		m_CurrentUnitRank = m_SelectedUnit.rank;
		m_CurrentLvl = m_SelectedUnit.level;
		m_CurrentUnitSkillCount = m_SelectedUnit.skills.Count;


		// Sprites are indexed by rarity minus one, shifted up by one at max rank. For example,
		// rarity 3 shows element 2, or element 3 at max rank.
		if(!m_SelectedUnit.isMaxRank)
			m_rarityGem.SetSprite(m_SpriteRarities[m_SelectedUnit.rarity-1].name, false);
		else
			m_rarityGem.SetSprite(m_SpriteRarities[m_SelectedUnit.rarity].name, false);

		m_TalentTab.OnHeroSelected(m_SelectedUnit, this);

		txtStory.text = character.localizedStory;
		txtRarity.text = character.maxLevel.ToString();
		txtRole.text = character.role;
		txtHeroName.text = character.localizedDisplayName == null ? null : character.localizedDisplayName.ToUpper();
		txtHeroClass.text = character.localizedName == null ? null : character.localizedName.ToUpper();

		m_heroPropertyImage1.gameObject.SetActive(true);
		// A null localized affinity shows as empty text. A null affinity also hides the icon
		// below.
		txtProperty.text = m_SelectedUnit.localizedAffinity == null ? Str.EMPTY : m_SelectedUnit.localizedAffinity;
		m_HeroPropertyTooltip.SetTooltip(m_SelectedUnit.affinity);
		if(m_SelectedUnit.affinity != null)
			m_heroPropertyImage1.SetSprite(m_SelectedUnit.affinityImage, false);
		else
			m_heroPropertyImage1.gameObject.SetActive(false);

		if(txtRace != null && !string.IsNullOrEmpty(m_SelectedUnit.localizedRace))
			txtRace.text = m_SelectedUnit.localizedRace;

		SetupCurrencyCosts();

		m_HeroPiece.Setup(character, 1, false, false);

		m_RarityBanner.Initialize(character);

		UpdatePower();

		// Only a different unit discards the model and its asset handle and restarts the load
		// delay that Update counts down.
		if(!changingUnit)
		{
			if(m_ModelObj != null)
			{
				Destroy(m_ModelObj);
				m_ModelObj = null;
			}
			m_LoadingTimer = TIME_UNTIL_MODEL_LOADS;

			if(m_ModelHandle != null)
			{
				m_ModelHandle.Unload();
				m_ModelHandle = null;
			}
		}

		// Selecting any hero leaves the talents tab, so PROFILE is applied instead.
		if(m_currentMenuState == MenuState.TALENTS)
			m_currentMenuState = MenuState.PROFILE;

		// SetRankupButtonState must run after SetupCurrencyCosts, which sets the rank-up flag that
		// was cleared at the top of this method.
		CheckAddExpAvailable();
		SetMenuState((int)m_currentMenuState);
		SetRankupButtonState();
	}

	/// <summary>
	/// Greys the rank-up button when no rank-up is available. At max rank it replaces the token
	/// counter with the max-rank label, overriding what SetupCurrencyCosts wrote. It also runs when
	/// the intro tutorial ends.
	/// </summary>
	private void SetRankupButtonState()
	{
		m_ButtonRankup.GetComponent<UIDesaturater>().SetGreyscaled(!m_SelectedUnitRankUpAvailable);
		if(m_SelectedUnit.isMaxRank)
		{
			txtHeroPieces.text = ScriptLocalization.TXT_SCRIPTS_Heroes_MaxRank.ToUpper();
		}
	}

	/// <summary>
	/// Fills the rank-up panel from the cost entry for the selected hero. A null entry means there
	/// is no further rank: the coin cost hides, the fully-ranked glow and texts show, and the bar
	/// is full. Otherwise the cost is tinted when coins are short, and the bar shows owned tokens
	/// over required tokens. Every currency update runs this again.
	/// </summary>
	private void SetupCurrencyCosts()
	{
		//disply rank cost here.
		GSCharacterRankUp rankupCost = GSCharacterRankUp.GetRankUpCosts(m_SelectedUnit);
		int? displayCoinCost = null;
		if(rankupCost != null)
		{
			displayCoinCost = rankupCost.coinCost;
		}


		m_RankupCurrencyIcon.SetActive(displayCoinCost.HasValue);

		if(displayCoinCost.HasValue)
		{
			m_TxtRankupCurrencyCost.gameObject.SetActive(true);
			m_FullyRankedUpGlow.SetActive(false);
			m_TxtRankupCurrencyCost.text = displayCoinCost.Value.ToString();
			m_TxtRankupCurrencyCost.color = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, displayCoinCost.Value, false) ? Color.white : ColorConstants.outOfResources;
			m_RankUpButtonImage.color = m_DefaultRankUpButtonColor;

			foreach(var text in m_FullyRankedUpTexts)
			{
				if(text != null)
					text.SetActive(false);
			}
		}
		else
		{
			m_TxtRankupCurrencyCost.gameObject.SetActive(false);
			m_FullyRankedUpGlow.SetActive(true);
			m_RankUpButtonImage.color = Color.white;

			foreach(var text in m_FullyRankedUpTexts)
			{
				if(text != null)
					text.SetActive(true);
			}
		}


		if(rankupCost != null && BlitzHelper.currentUser.items.ContainsKey(m_SelectedUnit.tokenItemID))
		{
			// Worked example: 30 owned tokens and 40 required show "30 / 40" and a fill of 0.75.
			txtHeroPieces.text = BlitzHelper.currentUser.items[m_SelectedUnit.tokenItemID] + " / " + rankupCost.tokenQuantity;

			float unitFillPercent = ((float)BlitzHelper.currentUser.items[m_SelectedUnit.tokenItemID]) / rankupCost.tokenQuantity;
			m_RankBar.SetCurrentFill(unitFillPercent);

			// The rank-up effects appear only on the profile tab. The flag is set regardless, so
			// SetMenuState can show the effects on a later return to PROFILE.
			if(m_SelectedUnit.canRankUp)
			{
				if(m_currentMenuState == MenuState.PROFILE)
				{
					m_FxRankupAura.SetActive(true);
					m_FxRankupButton.SetActive(true);
				}

				m_SelectedUnitRankUpAvailable = true;

				if(BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("hero rank up"))
					StoryDB.DoTutorialStoryIfNotDone("Hero Max Level");
			}
		}
		else if(rankupCost == null)
		{
			// Without a cost entry there is no next rank, so the bar is full.
			m_RankBar.SetCurrentFill(1);
		}
		else
		{
			// A cost exists, but the user holds none of the hero's token item.
			m_RankBar.SetCurrentFill(0f);
			txtHeroPieces.text = "0" + " / " + ((rankupCost == null) ? "?" : rankupCost.tokenQuantity.ToString());
		}

		// Without a cost entry the amount checked is int.MaxValue. The tint goes through
		// UITintable as the base color.
		UITintable.SetBaseColor(m_TxtRankupCurrencyCost, BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, displayCoinCost.HasValue ? displayCoinCost.Value : int.MaxValue, false) ? Color.white : ColorConstants.outOfResources);
	}

	/// <summary>
	/// Waits frame by frame until the model exists, because the buff animation and the rank-up
	/// camera both need it. It then plays the effects, queues a scrolling label and spawns the
	/// rank-up camera prefab from Resources. Clearing m_WaitingForRankUpResponse re-enables
	/// Button_Rankup.
	/// </summary>
	private IEnumerator RankUpSequence(Character character)
	{
		while(m_ModelObj == null)
			yield return null;
		
		LoadingManager.Instance.HideSmallLoad();

		Vector3 pos = VillageManager.Instance.HeroCollectionCharacterLocator.position;
		VillageEffects.Get().InstantiateEffect(VillageEffects.EffectType.rankUp, new Vector3(pos.x, pos.y - 2f, pos.z));
		PlayCharacterBuffAnim();
		VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.rankUpSmall, txtHeroPieces.rectTransform);
		AddToScrollingTextQueue(ScriptLocalization.TXT_SCRIPTS_Heroes_RankUp.ToUpper(), 52);

		GameObject rankupPanel = Instantiate(Resources.Load("VillageAnims/RankupAnim") as GameObject);
		rankupPanel.GetComponent<RankupCameraController>().Setup(m_ModelObj, character, GetComponentInParent<Canvas>().worldCamera);
		rankupTutDone = true;
		m_WaitingForRankUpResponse = false;
	}

	/// <summary>
	/// Instantiates the loaded prefab at the hero locator, turned -30 degrees about Y, and adds
	/// drag rotation and tap-triggered animations. Any existing model is destroyed and replaced.
	/// </summary>
	private void PlaceModel(GameObject prefab, Character character)
	{
		var classID = character.classID;
		GameObject model = MenuModelLoader.SetupPrefab(prefab, character.classID, VillageManager.Instance.HeroCollectionCharacterLocator, Vector3.zero,
		                                               Quaternion.Euler(0, -30f, 0), 1f, GetComponentInParent<Canvas>().worldCamera, gameObject );
		if( model != null && gameObject != null )
		{
			if(m_ModelObj != null)
			{
				Debug.LogError("GWAR GWAR GWAR");
				Destroy(m_ModelObj);
			}
			m_ModelObj = model;
			m_ModelObj.transform.localScale = m_ModelObj.transform.localScale * CHARACTER_MODEL_SCALE;

			// Adding gyroscope functionality to hero collection, use touch area established in editor
			var gyroscope = m_ModelObj.AddComponent<Gyroscope>();
			gyroscope.m_DraggableArea = m_GyroscopeTouchZone;

			// Gyroscope is now on the heroColletionCamera. Adding here a way to trigger animations from it when tapping the hero.
			AnimatorTapTriggering tapTrigger = m_ModelObj.AddComponent<AnimatorTapTriggering>();
			tapTrigger.m_Camera = VillageManager.Instance.heroColletionCamera;
			tapTrigger.m_ClassID = classID;

			// Apply sorting order to new model
			var particleSystems = m_ModelObj.GetComponentsInChildren<ParticleSystemRenderer>( true );
			foreach( var particleSys in particleSystems )
			{
				// Pushes model particles five sorting orders back; for example, 10 becomes 5.
				particleSys.sortingOrder -= 5;
			}
		}
	}

	/// <summary>
	/// Static, so every instance of this menu shares the prefab set through SetEnvironment and its
	/// single instance. ShowEnvironment creates the instance on first use and afterwards only
	/// reactivates it.
	/// </summary>
	private static GameObject s_EnvironmentPrefab = null;
	private static GameObject s_EnvironmentObject = null;
	public static void SetEnvironment(GameObject prefab)
	{
		s_EnvironmentPrefab = prefab;
	}

	private void ShowEnvironment()
	{
		// Without a prefab, this method logs an error and creates nothing.
		if (s_EnvironmentPrefab == null)
		{
			Debug.LogError("[menu_HeroCollections] Environment prefab not set.");
			return;
		}

		if (s_EnvironmentObject == null)
		{
			s_EnvironmentObject = Object.Instantiate(s_EnvironmentPrefab);
			s_EnvironmentObject.transform.SetParent(VillageManager.Instance.HeroCollectionCharacterLocator, false);
			s_EnvironmentObject.transform.localPosition = Vector3.zero;
		}

		s_EnvironmentObject.SetActive(true);
	}

	public void SubmenuClosed()
	{
		// Returns to the profile tab, which hides every submenu and can show the rank-up effects
		// again.
		SetMenuState((int)MenuState.PROFILE);
	}

	public void ResetMenuState()
	{
		// Reapplies the current tab, which also runs the active submenu's setup again with the
		// selected hero.
		SetMenuState((int)m_currentMenuState);
	}

	// BUTTON - hero exp
	// Opens the hero exp item list
	public void ButtonTemp_Exp()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		// A hero is capped at level = rank × 10. Level 20 at rank 2 gives 20/10 = 2 >= 2, so the
		// tooltip shows. Level 19 gives 1, so the list opens.
		if (m_SelectedUnit != null && m_SelectedUnit.level /10 >= m_SelectedUnit.rank)
		{
			Tooltip.Get().OpenTooltip("MaxHeroLevel");
			return;
		}

		m_ExpItemMenu.gameObject.SetActive(true);

		m_ExpItemMenu.Setup(m_SelectedUnit, this.UseExpPotion);
	}

	// BUTTON - hero rankup
	public void Button_Rankup()
	{
		// Ignored while a rank-up request is outstanding. RankUpSequence clears the flag.
		if(m_WaitingForRankUpResponse)
			return;

		GSCharacterRankUp rankupCost = GSCharacterRankUp.GetRankUpCosts(m_SelectedUnit);
		// A null cost means the hero is at its highest rank.
		if(rankupCost == null)
		{
			Tooltip.Get().OpenTooltip("MaxRarity");
			return;
		}

		bool isTokenReady = BlitzHelper.currentUser.items.ContainsKey(m_SelectedUnit.tokenItemID) && BlitzHelper.currentUser.items[m_SelectedUnit.tokenItemID] >= rankupCost.tokenQuantity;

		if(rankupCost != null && !isTokenReady)
		{
			Tooltip.Get().OpenTooltip("NeedHeroToken");
			return;
		}


		// The coin check runs only after the token check has passed.
		if(!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, rankupCost.coinCost, true))
			return;

		HideFx();

		m_FxOutroRankup.gameObject.SetActive(true);
		m_FxOutroRankup.AnimationState.SetAnimation(0, "Outro_Button_FX", false);
		m_WaitingForRankUpResponse = true;
		LoadingManager.Instance.ShowSmallLoad(1.0f);
		// The reply is not handled here. When this unit is selected again with a higher rank,
		// HeroSelected starts RankUpSequence, which clears the waiting flag and hides the loader.
		ServerManager.Instance.SendMSG_rankupUnit(m_SelectedUnit.unitID);
	}

	//NEW BOTTOM BUTTONS

	//BUTTON - {Hero options}
	public void Button_petCollection()
	{
		OpenPetCollection();
	}

	//BUTTON - {Hero options}
	public void Button_herodex()
	{
		CloseMenu();
	}

	public void OpenPetCollection()
	{
		m_submenu_Pets.Setup(m_SelectedUnit);
	}

	public void OpenTalentMenu()
	{
		m_SubMenuTalents.Initialize(m_SelectedUnit);
	}

	public void ButtonNextHero()
	{
		// Hero switching is disabled during the intro tutorial. The exp item list is closed
		// because it was set up for the previous hero.
		if(IntroTutorialManager.isTutorial)
			return;
		int newIndex = GetNextSortedHeroIndex();
		m_ExpItemMenu.gameObject.SetActive(false);
		HeroSelected(BlitzHelper.currentUser.units[m_UnitIDList[newIndex]]);
	}

	public void ButtonPrevHero()
	{
		if(IntroTutorialManager.isTutorial)
			return;
		int newIndex = GetPreviousSortedHeroIndex();
		m_ExpItemMenu.gameObject.SetActive(false);
		HeroSelected(BlitzHelper.currentUser.units[m_UnitIDList[newIndex]]);
	}

	// BUTTON - {Rarity tooltip} closes the rarity tooltip
	public void ButtonRarityTooltip()
	{
		ZoopAnimation.StartZoop(m_RarityTooltip, true);
	}

	public void ButtonRarityPopup()
	{
		ZoopAnimation.StartZoop(m_RarityPopup, true);
	}

	public void BackPressed()
	{
		// Tears down the model and asset handle as OnMenuClose does, then opens the hero grid and
		// runs its Setup once it is open.
		m_BackPressed = true;

		SetSubmenusActive(MenuState.NONE);

		if(m_ModelObj != null)
		{
			Destroy(m_ModelObj);
			m_ModelObj = null;
		}

		m_LoadingTimer = -1f;
		if(m_ModelHandle != null)
		{
			m_ModelHandle.Unload();
			m_ModelHandle = null;
		}
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);
		VillageManager.Instance.OpenMenu<menu_HeroGrid>( VillageManager.MenuType.HeroSelect, ( menu ) => 
		{
			menu.Setup();
		});
	}

	public override void OnMenuClose()
	{
		VillageManager.Instance.SetBottomVisible(true);

		SetSubmenusActive(MenuState.NONE);

		if(m_ModelObj != null)
		{
			Destroy(m_ModelObj);
			m_ModelObj = null;
		}

		// -1 stops the load countdown. Unloading the handle releases the requested asset.
		m_LoadingTimer = -1f;
		if(m_ModelHandle != null)
		{
			m_ModelHandle.Unload();
			m_ModelHandle = null;
		}
	}

	public void PlayChangeEffect()
	{
		// Spawns confetti at half the collider height above the locator; for example, a height of
		// 4 gives +2. With no capsule collider under the locator, nothing spawns.
		Vector3 charPos = VillageManager.Instance.HeroCollectionCharacterLocator.position;

		CapsuleCollider capColl = VillageManager.Instance.HeroCollectionCharacterLocator.GetComponentInChildren<CapsuleCollider>();
		if(capColl == null)
			return;

		VillageEffects.Get().InstantiateEffect(VillageEffects.EffectType.confetti, new Vector3(charPos.x, charPos.y + (capColl.height / 2f), charPos.z));
	}

	public bool IsPetSelected()
	{
		// True when the pet info panel currently holds a pet.
		return m_submenu_Pets.petInfo.GetPet() != null;
	}

	public void OpenPetInfoMenu(Pet pet)
	{
		m_submenu_Pets.petInfo.Setup(pet, BlitzHelper.currentUser.units[m_SelectedUnit.unitID]);
	}

	public void DeselectSelectedPet()
	{
		m_submenu_Pets.DeselectSelectedPet();
	}

	bool m_AnchorMoved = false;
	private void MoveAnchor()
	{
		// Also aligns the rank-up aura with the hero locator's position and rotation before the
		// manager events are subscribed.
		m_FxRankupAura.transform.position = VillageManager.Instance.HeroCollectionCharacterLocator.position;
		m_FxRankupAura.transform.rotation = VillageManager.Instance.HeroCollectionCharacterLocator.rotation;


		PetManager.OnAnyUpdate += PetsUpdated;
		UnitManager.OnUnitsUpdate += UnitsUpdated;
		CurrencyManager.OnCurrencyUpdate += CurrencyUpdated;
		m_AnchorMoved = true;

	}

	private void Awake()
	{
		// Caches the rank-up button's first child Image and its authored color. SetupCurrencyCosts
		// restores that color whenever a rank-up cost exists.
		m_RankUpButtonImage = m_ButtonRankup.transform.GetChild(0).GetComponent<Image>();
		m_DefaultRankUpButtonColor = m_RankUpButtonImage.color;
	}

	/// <summary>
	/// The exp bar and tutorial-end handlers are added here and removed in OnDisable, apart from
	/// the manager events that MoveAnchor adds.
	/// </summary>
	private void OnEnable()
	{
		// Hide villagecamera and show hero collection camera
		if(VillageManager.Instance != null)
		{
			if(VillageManager.Instance.villageCamera != null)
				VillageManager.Instance.villageCamera.gameObject.SetActive(false);
			if(VillageManager.Instance.heroColletionCamera != null)
				VillageManager.Instance.heroColletionCamera.gameObject.SetActive(true);
		}

		m_BackPressed = false;
		m_GoingToStore = false;
		m_frameHero.SetActive(true);
		m_ExpBar.OnLevelUp += LevelUpEvent;
		m_ExpBar.OnExpAnimationComplete += ExpAnimationCompleted;
		IntroTutorialManager.OnTutorialEnd += SetRankupButtonState;

		// If the exp item list is still open on enable, the profile tab is applied.
		if(m_ExpItemMenu.isActiveAndEnabled)
		{
			SetMenuState((int)MenuState.PROFILE);
		}

		base.OnEnable();
	}

	private void OnDisable()
	{
		// Show villagecamera and hide hero collection camera
		if(VillageManager.Instance != null)
		{
			if(VillageManager.Instance.villageCamera != null)
				VillageManager.Instance.villageCamera.gameObject.SetActive(true);
			if(VillageManager.Instance.heroColletionCamera != null)
				VillageManager.Instance.heroColletionCamera.gameObject.SetActive(false);
		}

		// Sends any potions still batched, so their consumption is requested even if the exp
		// animation never finished.
		SendBatchedPotions();

		PetManager.OnAnyUpdate -= PetsUpdated;
		UnitManager.OnUnitsUpdate -= UnitsUpdated;
		CurrencyManager.OnCurrencyUpdate -= CurrencyUpdated;
		m_AnchorMoved = false;

		// -1 marks no list position until HeroSelected sets it again.
		m_CurrentUnitIDListIndex = -1;
		m_frameHero.SetActive(false);
		m_ExpBar.OnLevelUp -= LevelUpEvent;
		m_ExpBar.OnExpAnimationComplete -= ExpAnimationCompleted;
		IntroTutorialManager.OnTutorialEnd -= SetRankupButtonState;


		base.OnDisable();
	}

	private void PetsUpdated(List<Pet> petsUpdated, string source)
	{
		UpdatePower();
	}

	private void UnitsUpdated(Character[] chars, string source)
	{
		UpdatePower();
	}

	private void CurrencyUpdated(long crownChange, long coinChange, string source)
	{
		SetupCurrencyCosts();
	}

	/// <summary>
	/// Rounds the displayed power; for example, 1234.6 shows 1235. Pet and unit updates call this.
	/// </summary>
	public void UpdatePower()
	{
		if(txtOvr != null && m_SelectedUnit != null)
		{
			txtOvr.text = Mathf.RoundToInt(m_SelectedUnit.displayPower).ToString();
		}
	}

	private void HideFx()
	{
		m_FxRankupAura.SetActive(false);
		m_FxRankupButton.SetActive(false);
		m_FxOutroRankup.gameObject.SetActive(false);
	}

	private void AddToScrollingTextQueue(string txt, int size, float delay=0f)
	{
		// Each entry is delayed 0.28 seconds more per entry already waiting. With two entries
		// queued and no extra delay, a new one fires after 0.56 seconds.
		m_TextScrollQueue.Add(new TextScrollQueueEvent(delay + 0.28f * m_TextScrollQueue.Count, size, txt));
	}

	/// <summary>
	/// Uses the locally accumulated exp rather than the unit's level, so a potion applied this
	/// frame counts before the server answers. For example, exp that maps to level 30 at rank 3
	/// gives 30/10 = 3 &gt;= 3, which is true.
	/// </summary>
	private bool IsAtMaxLevel()
	{
		if(m_SelectedUnit == null)
		{
			return false;
		}
		else
		{
			int unitLevel = GSLevelExperience.levelFromExperience(m_SelectedUnit.rarity, m_CurrentUnitExp);
			return unitLevel / 10 >= m_SelectedUnit.rank;
		}
	}

	/// <summary>
	/// Greys the exp effect at the level cap and, unless the bar is animating, replaces the exp
	/// text with the max-level title. The button images are white when any hero exp item is owned
	/// and grey otherwise.
	/// </summary>
	private void CheckAddExpAvailable()
	{
		int potions = BlitzHelper.currentUser.GetItemCategoryCount((int) LocalUser.ItemCategory.HERO_EXP_ITEM);
		bool isMaxLevel = IsAtMaxLevel();

		m_fxExpReady.GetComponent<UIDesaturater>().SetGreyscaled(isMaxLevel);

		if (isMaxLevel && !m_ExpBar.IsAnimating())
		{
			txtExp.text = LocUtil.Localize("TXT_UI_HeroCollection_TitleMaxLevel").ToUpper();
		}

		if(BlitzHelper.currentUser.GetItemCategoryCount((int)LocalUser.ItemCategory.HERO_EXP_ITEM) > 0)
		{
			foreach(Image image in m_expButton.GetComponentsInChildren<Image>())
				image.color = Color.white;
		}
		else
		{
			foreach(Image image in m_expButton.GetComponentsInChildren<Image>())
				image.color = Color.grey;
		}
	}

	/// <summary>
	/// Activates only the submenu that matches the given state
	/// </summary>
	public void SetSubmenusActive(MenuState activeMenuState)
	{
		// Exactly one submenu, or none for PROFILE and NONE, stays active after this call.
		m_submenu_Pets.gameObject.SetActive(activeMenuState == MenuState.PETS);
		m_submenuStats.gameObject.SetActive(activeMenuState == MenuState.STATS);
		m_submenu_Skills.gameObject.SetActive(activeMenuState == MenuState.SKILLS);

		m_SubMenuHeroGear.gameObject.SetActive(activeMenuState == MenuState.GEAR);
		m_SubMenuTalents.gameObject.SetActive(activeMenuState == MenuState.TALENTS);
	}

	private void PlayCharacterBuffAnim()
	{
		Animator animator = m_ModelObj == null ? null : m_ModelObj.GetComponentInChildren<Animator>();
		if( animator != null)
		{
			animator.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
		}
	}

	/// <summary>
	/// Takes the state as an int, and tabs are indexed from MenuState.PROFILE, so a value of
	/// PROFILE plus 2 highlights tab 2. Each non-profile state hides the rank-up effects and sets
	/// up its submenu with the selected hero before it is shown. The tab sound plays only on an
	/// actual change.
	/// </summary>
	public void SetMenuState(int m)
	{
		// Update tab colors
		for(int i = 0; i < m_Tabs.Length; i++)
		{
			if(i == m - (int)MenuState.PROFILE)
			{
				m_Tabs[i].m_Canvas.overrideSorting = true;
				m_Tabs[i].m_Canvas.sortingOrder = 5;
				m_Tabs[i].m_Icon.color = new Color(1f, 1f, 1f, 1f);
				m_Tabs[i].m_BG.color = new Color(1f, 1f, 1f, 1f);
				m_Tabs[i].m_Txt.color = new Color(1f, 1f, 1f, 1f);
				m_Tabs[i].m_Txt.enabled = true;
			}
			else
			{
				// Inactive tabs have their background scale reset to 1, and their icon and text
				// are faded to 30% alpha.
				m_Tabs[i].m_BG.rectTransform.localScale = new Vector3(1f, 1f, 1f);
				m_Tabs[i].m_Canvas.overrideSorting = false;
				m_Tabs[i].m_Canvas.sortingOrder = 0;
				m_Tabs[i].m_Icon.color = new Color(1f, 1f, 1f, 0.3f);
				m_Tabs[i].m_Txt.color = new Color(1f, 1f, 1f, 0.3f);
				m_Tabs[i].m_BG.color = new Color(0.6f, 0.6f, 0.6f);
				m_Tabs[i].m_Txt.enabled = false;
			}
		}

		MenuState newState = (MenuState)m;

		switch(newState)
		{
			case (MenuState.PROFILE):
			CheckAddExpAvailable();
			if(m_SelectedUnitRankUpAvailable)
			{
				m_FxRankupAura.SetActive(true);
				m_FxRankupButton.SetActive(true);
			}
			break;
			case (MenuState.STATS):
			HideFx();
			m_submenuStats.Setup(m_SelectedUnit);
			break;
			case (MenuState.GEAR):
			HideFx();
			m_SubMenuHeroGear.Setup(m_SelectedUnit);
			break;
			case (MenuState.SKILLS):
			HideFx();
			m_submenu_Skills.Setup(m_SelectedUnit);
			break;
			case (MenuState.TALENTS):
				{
				HideFx();
				m_SubMenuTalents.Initialize(m_SelectedUnit);
				break;
			}
			case (MenuState.PETS):
			HideFx();
			m_submenu_Pets.Setup(m_SelectedUnit);
			break;
			default:
			break;
		}

		SetSubmenusActive(newState);

		if(newState != m_currentMenuState)
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);

		m_currentMenuState = newState;
	}

	/// <summary>
	/// The current hero model. RankUpSequence and ExpAnimationCompletedSequence wait until it is
	/// non-null.
	/// </summary>
	[SerializeField]private GameObject m_ModelObj;

	/// <summary>
	/// Hides the navigation and back buttons while the exp bar animates or its follow-up coroutine
	/// runs. Then it drives the model load: spinner and countdown, an async bundle request, and
	/// placement once the request finishes and no model exists. A failed load logs an error and is
	/// not retried until the handle is cleared by another hero or by closing.
	/// </summary>
	private void Update ()
	{
		m_LeftHeroButton.SetActive(!m_ExpBar.IsAnimating() && m_LevelUpCoroutine == null);
		m_RightHeroButton.SetActive(!m_ExpBar.IsAnimating() && m_LevelUpCoroutine == null);
		m_BackButton.SetActive(!m_ExpBar.IsAnimating() && m_LevelUpCoroutine == null);

		if(m_SelectedUnit != null)
		{
			if(m_LoadingTimer > 0f)
			{
				if(!m_LoadingSpinner.isActiveAndEnabled)
					m_LoadingSpinner.ZoopEvent(true);
				// Unscaled time keeps the countdown running whatever the time scale is.
				m_LoadingTimer -= Time.unscaledDeltaTime;
			}
			else if(m_ModelHandle == null)
			{
				m_ModelHandle = DMBundleUtil.LoadAssetAsync<GameObject>(m_SelectedUnit.resourceName);
			}

			if(m_ModelObj == null && m_ModelHandle != null && m_ModelHandle.IsDone())
			{
				if(m_ModelHandle.GetAsset() != null)
				{
					if(m_LoadingSpinner.isActiveAndEnabled)
						m_LoadingSpinner.ZoopEvent(false);
					PlaceModel(m_ModelHandle.GetAsset(), m_SelectedUnit);
				}
				else
				{
					Debug.LogError(Str.Build("menu_HeroCollections.Update() Loading failed to model ", m_SelectedUnit.resourceName));
				}
			}
		}

		if(m_TextScrollQueue.Count > 0)
		{
			// Uses scaled delta time, unlike the load countdown. Decrementing i after RemoveAt
			// keeps the following entry from being skipped.
			for(int i = 0; i < m_TextScrollQueue.Count; i++)
			{
				m_TextScrollQueue[i].timeTillFire -= Time.deltaTime;
				if(m_TextScrollQueue[i].timeTillFire <= 0f)
				{
					ScrollingText.SpawnText(m_TextScrollQueue[i].txt, Color.white, m_TextScrollQueue[i].txtSize, 1.8f);
					m_TextScrollQueue.RemoveAt(i);
					i--;
				}
			}
		}
	}

	/// <summary>
	/// Maps an item ID to the number of potions of that item used since the last send.
	/// </summary>
	private Dictionary<int, int> m_BatchedPotions = new Dictionary<int, int>();
	/// <summary>
	/// Sends the whole batch as one request and clears it at once, so potions used during the
	/// request form a new batch. The character and total are captured now for the callback. For
	/// example, {101: 2, 205: 1} reports 3. m_PotionBatchPending stays true until the response
	/// arrives.
	/// </summary>
	public void SendBatchedPotions()
	{
		if (m_BatchedPotions.Count > 0)
		{
			m_PotionBatchPending = true;
			var character = m_SelectedUnit;
			var potionCount = m_BatchedPotions.Select((kvp) => kvp.Value).Sum();
			ServerManager.Instance.SendMSG_villageConsumeUnitEXPItems(m_SelectedUnit.unitID, m_BatchedPotions, (ServerObj_Response response) =>
			{
				PotionsBatchCompleted(response, character, potionCount);
			});
			m_BatchedPotions.Clear();
		}
	}

	/// <summary>
	/// Quest progress is recorded only on success. The pending flag clears either way, so the
	/// waiting coroutine resumes.
	/// </summary>
	private void PotionsBatchCompleted(ServerObj_Response response, Character character, int potionCount)
	{
		if (response.success)
		{
			QuestManager.Instance.PotionsConsumed(character, potionCount);
		}

		m_PotionBatchPending = false;
	}

	/// <summary>
	/// Applies a potion locally at once: it counts the potion into the batch, adds its exp to the
	/// cached and displayed exp, animates the bar and closes the item list at the cap. The server
	/// request waits for ExpAnimationCompleted.
	/// </summary>
	public void UseExpPotion(int itemID, int expAmount)
	{
		// Accumulate a batch of potions until the current potion animation ends, but queue them during the batching process too.
		if (!m_BatchedPotions.ContainsKey(itemID))
		{
			m_BatchedPotions.Add(itemID, 0);
		}
		m_BatchedPotions[itemID]++;

		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_potion_use");
		PlayChangeEffect();
		m_CurrentUnitExp += expAmount;
		m_SelectedUnit.displayExp = m_CurrentUnitExp;
		m_ExpBar.ShowExpGainAnimated(m_SelectedUnit, expAmount);
		CheckAddExpAvailable();

		if (IsAtMaxLevel())
		{
			m_ExpItemMenu.CloseMenu();
		}
	}

	public void OnPetUnequipped(Pet pet)
	{
		this.UpdatePower();
		m_BottomBar.OnPetUnequipped(pet);
	}

	public void OnPetEquipped(Pet pet)
	{
		this.UpdatePower();
		m_BottomBar.OnPetEquipped(pet);
	}

	public void OpenPetPreviews()
	{
		m_BottomBar.OpenPetPreviews();
	}

	public void ClosePetPreviews()
	{
		m_BottomBar.ClosePetPreviews();
	}

	public void ClosePetInfo()
	{
		m_submenu_Pets.petInfo.HidePanel();
	}

	/// <summary>
	/// Sends the batch before starting the sequence, which waits for the response and then
	/// refreshes from server-confirmed data.
	/// </summary>
	private void ExpAnimationCompleted(int startingTotalExp, int endingTotalExp)
	{
		SendBatchedPotions();
		m_LevelUpCoroutine = StartCoroutine(ExpAnimationCompletedSequence(startingTotalExp));
	}

	private Coroutine m_LevelUpCoroutine = null;
	/// <summary>
	/// Blocks input and waits for the model and the batch response. m_LevelUpCoroutine is cleared
	/// before Setup, because Setup returns early while it is set. After 0.2 seconds, if the
	/// starting exp maps to a lower level than the current one, the level-up panel shows and 0.5
	/// seconds more pass before input is unblocked.
	/// </summary>
	private IEnumerator ExpAnimationCompletedSequence(int startingTotalExp)
	{
		LoadingManager.Instance.EnableInputBlocker();
		while(m_ModelObj == null)
			yield return null;

		if(m_PotionBatchPending)
			LoadingManager.Instance.ShowSmallLoad(0.6f);

		while (m_PotionBatchPending)
			yield return null;

		LoadingManager.Instance.HideSmallLoad();
		m_ExpBar.ShowExp(m_SelectedUnit, 0);

		m_LevelUpCoroutine = null;
		Setup();


		yield return new WaitForSeconds(0.2f);

		var startLevel = GSLevelExperience.levelFromExperience(m_SelectedUnit.rarity, startingTotalExp);
		if(startLevel < m_SelectedUnit.level)
		{
			m_submenuLevelUp.ShowLevelUp(m_SelectedUnit, m_ModelObj, startingTotalExp, m_SelectedUnit.displayExp);
			yield return new WaitForSeconds(0.5f);
		}

		LoadingManager.Instance.DisableInputBlocker();
		m_LevelUpCoroutine = null;
	}

	/// <summary>
	/// Runs for each level crossed during the exp bar animation, updating the level text before the
	/// server confirms.
	/// </summary>
	private void LevelUpEvent(int newLvl)
	{
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_xp_flash");
		txtLvl.text = ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + newLvl;
		VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.lvlUpSmall, heroLevelFXAnchor);
	}

	public void ChangeTopConfig()
	{
		if(VillageManager.Instance != null)
		{
			VillageManager.Instance.SetBottomVisible(false);
			VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, true, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
		}
	}

	/// <summary>
	/// Steps forward with wraparound to the next unit whose affinity matches the grid's sort
	/// affinity, or to any unit when none is set. With 4 IDs and index 3, it tries 0 first. If no
	/// other unit matches, the loop ends back at the current index.
	/// </summary>
	private int GetNextSortedHeroIndex()
	{
		int newIndex = m_CurrentUnitIDListIndex;

		// If we are sorting by something, lets find the next hero in the UnitIDList that can be matched up to the current hero
		string sortAffinity = menu_HeroGrid.GetSortAffinity();

		do
		{
			newIndex = Util.Mod(newIndex + 1, m_UnitIDList.Count);

			Character nextCharacter = BlitzHelper.currentUser.units[m_UnitIDList[newIndex]];
			if(string.IsNullOrEmpty(sortAffinity) || nextCharacter.affinity == sortAffinity)
			{
				break;
			}
			else
			{
				continue;
			}

		} while(newIndex != m_CurrentUnitIDListIndex);

		return newIndex;
	}

	/// <summary>
	/// Mirror of GetNextSortedHeroIndex going backwards. With 4 IDs and index 0, it tries 3 first.
	/// </summary>
	private int GetPreviousSortedHeroIndex()
	{

		int newIndex = m_CurrentUnitIDListIndex;

		// If we are sorting by something, lets find the previous hero in the UnitIDList that can be matched up to the current hero
		string sortAffinity = menu_HeroGrid.GetSortAffinity();

		do
		{
			newIndex = Util.Mod(newIndex - 1, m_UnitIDList.Count);

			Character nextCharacter = BlitzHelper.currentUser.units[m_UnitIDList[newIndex]];
			if(string.IsNullOrEmpty(sortAffinity) || nextCharacter.affinity == sortAffinity)
			{
				break;
			}
			else
			{
				continue;
			}

		} while(newIndex != m_CurrentUnitIDListIndex);

		return newIndex;
	}

	/// <summary>
	/// Filters the user's units by the grid's sort affinity when one is set, and sorts them with
	/// the grid's comparer, so browsing follows the grid order. It returns only the unit IDs.
	/// </summary>
	private List<int> GetSortedUnitIDs()
	{
		string sortAffinity = menu_HeroGrid.GetSortAffinity();

		List<Character> unitIdList = null;

		if(string.IsNullOrEmpty(sortAffinity))
		{
			unitIdList = new List<Character>(BlitzHelper.currentUser.units.Values);
		}
		else
		{
			unitIdList = new List<Character>(BlitzHelper.currentUser.units.Values.Where(character => character.affinity == sortAffinity));
		}

		unitIdList.Sort(menu_HeroGrid.CompareTo);
		return unitIdList.ConvertAll(character => character.unitID);
	}
		
}
