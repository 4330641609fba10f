/*
 * Runs the in-battle options menu and keeps the player's battle settings in PlayerPrefs:
 * auto-battle, game speed, music and SFX volume, and cut scenes. Awake publishes the instance to
 * the static accessors, and OnDestroy clears it, so that code elsewhere can read auto-battle and
 * cut-scene state. Start wires the buttons, restores the saved auto-battle state and appends VIP
 * battle speeds to the speed list. InitGameSpeed then applies the stored speed index. Opening the
 * menu pauses time, SFX, dialogue and target input and hides the skill panels. Closing it reverses
 * each of those steps.
 */
using Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_BattleOptions : MonoBehaviour
{
	private static string DEFAULT_GAME_SPEED_PROPERTY_ID = "default game speed";
	private static string CUT_SCENES_KEY = "BattleOptions_CutScenes";
	private static string GAME_SPEED_KEY = "BattleOptions_GameSpeed";
	private static string GAME_MUSICVOLUME_KEY = "GameOptions_MusicVolume";
	private static string GAME_SFXVOLUME_KEY = "GameOptions_SFXVolume";
	public static string GAME_AUTOBATTLE_KEY = "BattleOptions_AutoBattle";
	private static string ROUND_LIMIT_TOOLTIP_ID = "RoundLimit";
	private static string ENEMIES_LEFT_TOOLTIP_ID = "EnemiesLeft";

	/// <summary>
	/// Returns null before Awake has run and after OnDestroy.
	/// </summary>
	public static menu_BattleOptions Get()
	{
		return s_Singleton;
	}

	/// <summary>
	/// With no live menu, auto-battle reads as off.
	/// </summary>
	public static bool IsAutoBattleOn()
	{
		if (s_Singleton == null)
		{
			return false;
		}
		return s_Singleton.m_AutoBattleOn;
	}

	/// <summary>
	/// With no live menu, cut scenes default to on.
	/// </summary>
	public static bool AreCutScenesOn()
	{
		if (s_Singleton == null)
		{
			return true;
		}
		return s_Singleton.m_CutScenesOn;
	}

	public void SetGraphicsTestMode(int mode)
	{
		if( mode < 1 || mode > 4 )
			return;
	}

	public void ToggleCutScenes(bool on)
	{
		m_CutScenesOn = on;
		PlayerPrefs.SetInt(CUT_SCENES_KEY, (!m_CutScenesOn) ? 0 : 1);
	}

	/// <summary>
	/// Turning auto-battle on keeps the screen awake (Unity's NeverSleep, -1), and turning it off
	/// restores the system sleep setting (-2). PvP and raid battles are not saved, so they do not
	/// overwrite the player's normal preference. The static method works without a menu instance
	/// and still notifies BattleManager.
	/// </summary>
	public static void ToggleAutoBattle(bool on)
	{
		Screen.sleepTimeout = ((!on) ? (-2) : (-1));
		if (!BattleInitData.isPvP && !BattleInitData.isRaidEvent)
		{
			PlayerPrefs.SetInt(GAME_AUTOBATTLE_KEY, (!on) ? 0 : 1);
		}
		if (s_Singleton != null)
		{
			s_Singleton.m_AutoBattleOn = on;
			s_Singleton.m_AutoBattleIcon.color = ((!on) ? Color.white : Color.cyan);
		}
		if (on && BattleManager.Instance() != null)
		{
			BattleManager.Instance().AutoBattleActivated();
		}
	}

	/// <summary>
	/// Out-of-range indexes are ignored, and the stored index stays unchanged. At index 0 a
	/// server-defined "default game speed" property, when present, replaces GAME_SPEEDS[0] as the
	/// time scale. The label still shows GAME_SPEEDS[index]. The intro tutorial battle is pinned to
	/// 1x and never saves a speed.
	/// </summary>
	public void ChangeGameSpeed(int index)
	{
		if (IntroTutorialManager.isIntroBattle) {
			TimeScaleManager.SetBaseTimeScale(1f);
			return;
		}
		if (index < 0 || index >= GAME_SPEEDS.Count) {
			return;
		}
		m_GameSpeedIndex = index;
		if (m_GameSpeedIndex == 0 && GSProperties.IDExists(DEFAULT_GAME_SPEED_PROPERTY_ID)) {
			TimeScaleManager.SetBaseTimeScale(GSProperties.ByIdAsFloat(DEFAULT_GAME_SPEED_PROPERTY_ID));
		} else {
			TimeScaleManager.SetBaseTimeScale(GAME_SPEEDS[m_GameSpeedIndex]);
		}
		PlayerPrefs.SetInt(GAME_SPEED_KEY, m_GameSpeedIndex);
		m_GameSpeedText.text = "x" + GAME_SPEEDS[index].ToString();
		// Speeds unlocked through VIP get the yellow text, shield and VIP button sprite. Any other
		// speed above index 0 is shown in cyan.
		if (VIP_SPEEDS.Contains (GAME_SPEEDS [m_GameSpeedIndex])) {
			m_GameSpeedText.color = ColorConstants.VipBattleSpeedYellowText;
			VIP_Shield.gameObject.SetActive (true);
			m_GameSpeedImage.SetSprite("Butt_VMSpeed",false);
		} else {
			m_GameSpeedText.color = (m_GameSpeedIndex <= 0) ? Color.white : Color.cyan;
			VIP_Shield.gameObject.SetActive (false);
			m_GameSpeedImage.SetSprite("Butt_BattleOptions",false);
		}
	}

	/// <summary>
	/// Returns the saved index, not a multiplier, and 0 when nothing is saved.
	/// </summary>
	public int GetGameSpeed()
	{
		return PlayerPrefs.GetInt(GAME_SPEED_KEY);
	}

	/// <summary>
	/// The label text comes from AudioManager after the new level is applied. The highlight colour
	/// follows the value then stored under GAME_MUSICVOLUME_KEY: white at 0 or below, the active
	/// colour otherwise.
	/// </summary>
	public void ChangeMusicVolume(int index)
	{
		if (index < 0 || index >= AudioManager.VOLUMES.Length)
		{
			return;
		}
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
		Singleton<AudioManager>.Instance.SetMusicVolume(index);
		m_MusicButtonTitle.text = Singleton<AudioManager>.Instance.CurrentMusicLevel();
		int @int = PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY);
		m_MusicButtonTitle.color = ((@int <= 0) ? Color.white : m_ActiveMenuButtonColor);
		m_MusicMenuIcon.color = ((@int <= 0) ? Color.white : m_ActiveMenuButtonColor);
	}

	/// <summary>
	/// Works the same way as ChangeMusicVolume, but for sound effects.
	/// </summary>
	public void ChangeSFXVolume(int index)
	{
		if (index < 0 || index >= AudioManager.VOLUMES.Length)
		{
			return;
		}
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
		Singleton<AudioManager>.Instance.SetSFXVolume(index);
		m_SFXButtonTitle.text = Singleton<AudioManager>.Instance.CurrentSFXLevel();
		int @int = PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY);
		m_SFXMenuIcon.color = ((@int <= 0) ? Color.white : m_ActiveMenuButtonColor);
		m_SFXButtonTitle.color = ((@int <= 0) ? Color.white : m_ActiveMenuButtonColor);
	}

	public void ShowInfo()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		statusEffectsHelpPopup.Show();
	}

	/// <summary>
	/// Confirming plays the flee audio state and leaves the battle. Cancelling calls OpenMenu
	/// again, which re-applies the paused menu state.
	/// </summary>
	public void Flee()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		PopupManager.Instance().NewConfirmationPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Flee_QuitBattle, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Flee_Confirm, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_Quit, I2.Loc.ScriptLocalization.TXT_UI_Generic_Cancel,delegate
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.BATTLE_FLEE, string.Empty, false);
			FleeNoQuestionsAsked();
		}, delegate
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			OpenMenu();
		}, ColorConstants.buttonBlue, ColorConstants.buttonBlue);
	}

	/// <summary>
	/// The saved battle-start authentication key is deleted before fleeing, so it does not outlive
	/// the abandoned battle.
	/// </summary>
	public void FleeNoQuestionsAsked()
	{
		if (PlayerPrefs.HasKey("BattleStartAuthenticationSaved"))
		{
			PlayerPrefs.DeleteKey("BattleStartAuthenticationSaved");
		}
		BattleOverManager.Get().Flee();
	}

	public void SetProgressPanelActive(bool active) {
		m_ProgressPanel.SetActive (active);
	}

	/// <summary>
	/// currentWave is zero-based, so it is shown as currentWave + 1 against the number of enemy
	/// waves. For example, wave 0 of 3 passes 1 and 3. Draft dungeons only hide the tooltip and
	/// leave the progress text unchanged.
	/// </summary>
	public void UpdateProgressText(int currentWave, int currentRound)
	{
		m_ProgressPanel.SetActive (true);

		if (BattleInitData.isDraftDungeon) {
			m_ProgressTooltip.gameObject.SetActive (false);
		} else {
			string progressText = LocUtil.Localize ("TXT_SCRIPTS_BattleUI_Wave", currentWave + 1, BattleInitData.enemies.Count);
			// A wave with reinforcements shows the enemies left. Otherwise a round-limited map
			// shows the rounds left. In both cases the wave text is dropped when the battle has
			// only one wave.
			if (currentWave < BattleInitData.enemyReinforcements.Count && BattleInitData.enemyReinforcements[currentWave].Length > 0) {
				string enemiesLeftText = LocUtil.Localize ("TXT_SCRIPTS_BattleUI_EnemiesLeft", BattleManager.GetEnemyCountRemainingThisWave());
				progressText = ((BattleInitData.enemies.Count <= 1) ? enemiesLeftText : Str.Build(progressText, " ", enemiesLeftText));

				m_ProgressTooltip.gameObject.SetActive (true);
				m_ProgressTooltip.SetTooltip (ENEMIES_LEFT_TOOLTIP_ID);
			}
			else if (BattleInitData.map.HasRoundLimit())
			{
				// Rounds left counts the current round. For example, with a limit of 10 at round
				// 4, 10 + 1 - 4 = 7.
				string roundsLeftText = LocUtil.Localize("TXT_SCRIPTS_BattleUI_Round", BattleInitData.map.m_RoundLimit + 1 - currentRound);
				progressText = ((BattleInitData.enemies.Count <= 1) ? roundsLeftText : Str.Build(progressText, " ", roundsLeftText));
	
				m_ProgressTooltip.gameObject.SetActive (true);
				m_ProgressTooltip.SetTooltip (ROUND_LIMIT_TOOLTIP_ID);
			}
			LocUtil.AssignText (m_ProgressText, progressText);
		}
	}

	public void SetProgressText(string text) {
		LocUtil.AssignText (m_ProgressText, text);
	}

	/// <summary>
	/// The progress panel stays hidden until UpdateProgressText or SetProgressPanelActive shows it.
	/// </summary>
	private void Awake()
	{
		s_Singleton = this;

		m_ProgressPanel.SetActive (false);
	}

	private void Start()
	{
		if (m_DevObjects != null)
		{
			for (int i = 0; i < m_DevObjects.Length; i++)
			{
				m_DevObjects[i].SetActive(false);
			}
		}

		if (m_DevMenuPanel != null)
		{
			UnityEngine.Object.Destroy (m_DevMenuPanel);
			m_DevMenuPanel = null;
		}

		m_OpenMenuButton.onClick.AddListener(delegate
		{
			OnMenuButtonTapped();
		});
		m_CloseMenuButton.onClick.AddListener(delegate
		{
			CloseMenu();
		});
		m_InfoButton.onClick.AddListener(delegate
		{
		});
		m_QuitButton.onClick.AddListener(delegate
		{
			Flee();
		});
		// Two listeners are registered on the auto-battle button: one flips the state and one
		// plays the toggle sound.
		m_AutoBattleButton.onClick.AddListener(delegate
		{
			ToggleAutoBattle(!m_AutoBattleOn);
		});
		m_AutoBattleButton.onClick.AddListener(delegate
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
		});
		m_GameSpeedButton.onClick.AddListener(delegate
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
			// Cycles through the speed list and wraps to the first entry. For example, with three
			// speeds, index 2 + 1 = 3 % 3 = 0.
			ChangeGameSpeed((m_GameSpeedIndex + 1) % GAME_SPEEDS.Count);
		});
		m_MusicButton.onClick.AddListener(delegate
		{
			// Steps to the next volume level and wraps to level 0 after the last one.
			ChangeMusicVolume((PlayerPrefs.GetInt(AudioManager.GAME_MUSICVOLUME_KEY) + 1) % AudioManager.VOLUMES.Length);
		});
		m_SFXButton.onClick.AddListener(delegate
		{
			ChangeSFXVolume((PlayerPrefs.GetInt(AudioManager.GAME_SFXVOLUME_KEY) + 1) % AudioManager.VOLUMES.Length);
		});
		m_SFXButtonTitle.text = Singleton<AudioManager>.Instance.CurrentSFXLevel();
		m_MusicButtonTitle.text = Singleton<AudioManager>.Instance.CurrentMusicLevel();
		m_InfoButton.onClick.AddListener(delegate
		{
			ShowInfo();
		});
		
		if (m_DevMenuPanel != null)
		{
			m_DEVCloseDebugOptionsButton.onClick.AddListener(CloseDebugOptions);
			m_DEVFleeButton.onClick.AddListener(Flee);
			m_DEVCutSceneToggle.onValueChanged.AddListener(ToggleCutScenes);
			m_DEVCrashGameButton.onClick.AddListener(CrashTheGame);

			m_DEVCutSceneToggle.isOn = (PlayerPrefs.GetInt(CUT_SCENES_KEY, 1) == 1);
			m_DEVFullDamageBreakdownToggle.isOn = s_FullDamageBreakdownOn;
			m_DEVFullDamageBreakdownToggle.onValueChanged.AddListener (delegate(bool x) {
				s_FullDamageBreakdownOn = x;
			});
		}
		// The index is only loaded here. It takes effect when InitGameSpeed calls ChangeGameSpeed.
		m_GameSpeedIndex = PlayerPrefs.GetInt(GAME_SPEED_KEY, 0);

		//RAID has different autobattle settings
		if (BattleInitData.isPvP || BattleInitData.isRaidEvent) {
			ToggleAutoBattle( false );
		} else {
			ToggleAutoBattle (PlayerPrefs.GetInt (GAME_AUTOBATTLE_KEY, 0) == 1);
		}

		if (m_BattleUIManager == null)
		{
			m_BattleUIManager = FindObjectOfType<BattleUIManager>();
		}
		m_Overlay.gameObject.SetActive(false);
		
		statusEffectsHelpPopup.gameObject.SetActive(false);
		
		foreach (GameObject gameObject in m_HiddenButtons)
		{
			gameObject.SetActive(false);
		}

		// Each VIP battle-speed benefit earned at the current VIP points is added to GAME_SPEEDS
		// once and recorded in VIP_SPEEDS. This must happen before InitGameSpeed. Otherwise a
		// saved index that points at a VIP speed falls outside the list and is ignored.
		GSVipBenefit[] cumulativeBenefits = GSVipBenefit.GetCumulativeBenefitsOfType(GSVipBenefit.BenefitType.BattleSpeed, Singleton<VipManager>.Instance.VipPoints);
		foreach( var benefit in cumulativeBenefits ) {
			if (!GAME_SPEEDS.Contains (benefit.IntVariable)) {
				GAME_SPEEDS.Add (benefit.IntVariable);
			}
			VIP_SPEEDS.Add (benefit.IntVariable);

		}
	}

	public void InitGameSpeed()
	{
		ChangeGameSpeed(m_GameSpeedIndex);
	}

	/// <summary>
	/// Refreshes the volume highlight colours from the stored levels, then toggles the menu. The
	/// character property images and black background are shown only while the menu is open.
	/// </summary>
	public void OnMenuButtonTapped()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);

		int sfxPref = PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY);
		int musicPref = PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY);
		m_SFXMenuIcon.color = ((sfxPref <= 0) ? Color.white : m_ActiveMenuButtonColor);
		m_MusicMenuIcon.color = ((musicPref <= 0) ? Color.white : m_ActiveMenuButtonColor);
		m_SFXButtonTitle.color = ((sfxPref <= 0) ? Color.white : m_ActiveMenuButtonColor);
		m_MusicButtonTitle.color = ((musicPref <= 0) ? Color.white : m_ActiveMenuButtonColor);

		if (m_IsMenuOpen) {
			EnableProperites (false);
			BattleUIManager.Instance().EnableBlackBackground (false);
			CloseMenu();
		}
		else {
			EnableProperites (true);
			BattleUIManager.Instance ().EnableBlackBackground (true);
			OpenMenu();
		}
	}

	/// <summary>
	/// Assumes BattleUIManager.Instance() is set, because it is dereferenced directly.
	/// </summary>
	static void EnableProperites (bool b) {
		List<DMCharacterUIHandler> characterUIHandlers = BattleUIManager.Instance().allCharacterUIHandlers;
		foreach (var item in characterUIHandlers) {
			item.propertyImage.gameObject.SetActive (b);
		}
	}

	/// <summary>
	/// Restores the input flags, status-effect filtering and the system sleep timeout when the menu
	/// is disabled, so they do not stay in their menu or auto-battle state.
	/// </summary>
	private void OnDisable()
	{
		Screen.sleepTimeout = -2;
		TargetSelectionManager.s_AcceptInput = true;
		DMStatusBar.s_FilterStatusEffects = true;
	}

	/// <summary>
	/// Blocks target selection, shows unfiltered status effects above other canvases, and pauses
	/// time, SFX and dialogue.
	/// </summary>
	public void OpenMenu()
	{
		TargetSelectionManager.s_AcceptInput = false;
		DMStatusBar.s_FilterStatusEffects = false;
		m_StatusBarCanvas.overrideSorting = true;
		TimeScaleManager.Get().Pause();
		
		Singleton<AudioManager>.Instance.PauseSFX();
		
		DialogueManager.Get().Hide();
		
		m_IsMenuOpen = true;
		
		if (m_DevMenuPanel != null)
		{
			m_DevMenuPanel.SetActive (true);
		}

		m_Overlay.gameObject.SetActive(true);
		m_OpenMenuButtonIcon.GetComponentInChildren<Image>().color = m_ActiveMenuButtonColor;

		m_OpenMenuIcon.SetSprite ("Ico_Pause", false);
		
		foreach (GameObject gameObject in m_HiddenButtons)
		{
			gameObject.SetActive(true);
		}
		// The skill panels are made invisible, and the selection panel stops taking raycasts, so
		// taps cannot reach it through the menu.
		m_BattleUIManager.skillSelectionPanel.SetAlpha(0f);
		m_BattleUIManager.skillSelectionPanel.GetComponent<CanvasGroup> ().blocksRaycasts = false;
		m_BattleUIManager.skillActivationPanel.GetComponent<CanvasGroup> ().alpha = 0f;

		m_BattleUIManager.hideBottomBar();
	}

	/// <summary>
	/// Reverses each step of OpenMenu, with time unpaused near the end after the UI is restored.
	/// </summary>
	public void CloseMenu()
	{
		TargetSelectionManager.s_AcceptInput = true;
		DMStatusBar.s_FilterStatusEffects = true;
		m_StatusBarCanvas.overrideSorting = false;
		m_IsMenuOpen = false;

		if (m_DevMenuPanel != null)
		{
			m_DevMenuPanel.SetActive (false);
		}
		m_Overlay.gameObject.SetActive(false);
		m_OpenMenuButtonIcon.GetComponentInChildren<Image>().color = Color.white;

		m_OpenMenuIcon.SetSprite ("Ico_Gear", false);

		BattleUIManager.Instance().EnableBlackBackground(false);
		EnableProperites (false);

		foreach (GameObject gameObject in m_HiddenButtons)
		{
			gameObject.SetActive(false);
		}
		m_BattleUIManager.skillSelectionPanel.SetAlpha(1f);
		m_BattleUIManager.skillSelectionPanel.GetComponent<CanvasGroup> ().blocksRaycasts = true;
		m_BattleUIManager.skillActivationPanel.GetComponent<CanvasGroup> ().alpha = 1f;

		m_BattleUIManager.showBottomBar();
		TimeScaleManager.Get().UnPause();
			
		Singleton<AudioManager>.Instance.UnPauseSFX();

		DialogueManager.Get().UnHide();
	}

	public void CloseDebugOptions()
	{
		if (m_DevMenuPanel != null)
		{
			m_DevMenuPanel.SetActive (false);
		}
	}

	private void CrashTheGame() {
		System.Runtime.InteropServices.Marshal.ReadIntPtr(System.IntPtr.Zero);
	}

	/// <summary>
	/// Clearing the instance makes the static accessors return their defaults instead of touching a
	/// destroyed object.
	/// </summary>
	private void OnDestroy()
	{
		s_Singleton = null;
	}

	/// <summary>
	/// Nothing opens when the tooltip or the player's highest battle-speed benefit is missing. The
	/// formatted text receives the benefit's speed value and the current VIP tier level.
	/// </summary>
	public void VIPSpeedTooltip() {
		GSVipBenefitData data = GSVipBenefitData.ByBenefitType (GSVipBenefit.BenefitType.BattleSpeed);
		GSTooltip tooltip = GSTooltip.ByID (data.ActiveBenefitTooltipID);
		if (tooltip != null) {
			GSVipBenefit benefit = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.BattleSpeed, Singleton<VipManager>.Instance.VipPoints);
			if (benefit != null) {
				// Formatting overwrites the tooltip's own text, so it is formatted from the
				// unformatted localized text each time.
				tooltip.localizedInfoText = string.Format(LocUtil.Localize(tooltip.infoText),benefit.IntVariable,Singleton<VipManager>.Instance.GetCurrentTierLevel ());
				Tooltip.Get ().OpenTooltip (tooltip);
			}
		}
	}
}
