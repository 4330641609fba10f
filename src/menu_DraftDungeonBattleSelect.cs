/*
 * Shows a two-choice hero pick for the draft dungeon, used either to fill the starting team or to
 * replace a hero who died in battle. Both public entry points fill the active-team slots, record
 * the first empty slot and hand the draft list to Initialize. Initialize takes the next two
 * candidates off that list and shows the two after them as previews. A button press, or the timer
 * running out in the replacement case, picks one candidate, discards the other and starts loading
 * the picked hero. Update polls for that load to end, then Draft or Spawn applies the pick, and
 * the menu closes once both the load and the select animation have finished.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;
using Core;

public partial class menu_DraftDungeonBattleSelect : MonoBehaviour
{
	private static readonly string TIME_LIMIT_PROPERTY = "time limit draft dungeon choosing";
	/// <summary>
	/// Maps a lowercased enemy affinity to its icon in m_OpponentProperties. Initialize looks up
	/// every enemy's affinity here, so an affinity outside these five keys makes the indexer throw.
	/// </summary>
	private static readonly Dictionary<string, int> PROPERTY_INDICES = new Dictionary<string, int>()
	{
		{ "gaea", 0 },
		{ "mirror", 1 },
		{ "elemental", 2 },
		{ "wyld", 3 },
		{ "dark", 4 }
	};

	private void Awake()
	{
		// Starts hidden; only Initialize shows it, after one of the two entry points has filled
		// the slots.
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Asks the user to either swap one of his heroes into the match, or discard this choice.
	/// </summary>
	/// <param name="deadCharacter">Dead character.</param>
	/// <param name="draftList">Draft list.</param>
	public void ReplaceDeadCharacter(BattleCharacter deadCharacter, List<Character> draftList)
	{
		// A non-null dead character marks replacement mode: it turns on the pick timer and makes
		// Update call Spawn instead of Draft. m_DraftedCharacters stays null here because only
		// Draft adds to it.
		m_DeadCharacter = deadCharacter;
		m_SelectedChar = null;
		m_DraftedCharacters = null;
		int index = 0;

		// Set up slots for the active characters.
		foreach (BattleCharacter activeChar in BattleManager.Instance().characterManager.heroes.Values)
		{
			// Dead heroes are skipped so their slot counts as free; the first free slot is where
			// the picked hero's portrait flies to.
			if (activeChar.character.isDead)
			{
				continue;
			}

			if (index >= m_ActiveCharacterPortraits.Length)
			{
				Debug.LogError("menu_DraftDungeonBattleSelect.Initialize: More active heroes than anticipated.");
				// Extra heroes are logged and skipped without advancing index, so the full-slot
				// check below also trips.
				continue;
			}

			m_ActiveCharacterPortraits[index].InitializeStaticCharacter(activeChar.character);
			index++;
		}
		
		// With every slot taken there is nowhere to put a new hero, so the menu stays hidden and
		// Initialize is not run.
		if (index >= m_ActiveCharacterPortraits.Length)
		{
			gameObject.SetActive(false);
			return;
		}

		// Get the transform for the first empty slot.
		m_FirstEmptySlot = m_ActiveCharacterPortraits[index].transform;

		// Clear out the remaining slots.
		for (int emptyIndex = index; emptyIndex < m_ActiveCharacterPortraits.Length; emptyIndex++)
		{
			m_ActiveCharacterPortraits[emptyIndex].InitializeEmpty();
		}

		Initialize(draftList);
	}

	/// <summary>
	/// Asks the user to draft a char; which replaces the new char and removes it from draft list.
	/// Used for setting up the initial team of chars at the start of the run.
	/// </summary>
	/// <param name="draftedCharacters">Drafted characters.</param>
	/// <param name="draftList">Draft list.</param>
	public void DraftForCharacterSetup(List<Character> draftedCharacters, List<Character> draftList)
	{
		m_DeadCharacter = null;
		m_SelectedChar = null;
		// Kept by reference so Draft can append the picked hero to the caller's list.
		m_DraftedCharacters = draftedCharacters;
		int index = 0;

		// Set up slots for the active characters.
		foreach (Character activeChar in draftedCharacters)
		{
			if (index >= m_ActiveCharacterPortraits.Length)
			{
				Debug.LogError("menu_DraftDungeonBattleSelect.Initialize: More active heroes than anticipated.");
				continue;
			}

			m_ActiveCharacterPortraits[index].InitializeStaticCharacter(activeChar);
			index++;
		}

		if (index >= m_ActiveCharacterPortraits.Length)
		{
			gameObject.SetActive(false);
			return;
		}

		// Get the transform for the first empty slot.
		m_FirstEmptySlot = m_ActiveCharacterPortraits[index].transform;
		
		// Clear out the remaining slots.
		for (int emptyIndex = index; emptyIndex < m_ActiveCharacterPortraits.Length; emptyIndex++)
		{
			m_ActiveCharacterPortraits[emptyIndex].InitializeEmpty();
		}

		Initialize(draftList);
	}

	public void ButtonHero1()
	{
		// The other candidate is passed as the one to discard.
		SelectCharacter(m_Char1, m_Char2);
		PlaySelectAnimation(m_CharacterPortraitOne.transform, m_CharacterPortraitTwo.transform);
	}

	public void ButtonHero2()
	{
		SelectCharacter(m_Char2, m_Char1);
		PlaySelectAnimation(m_CharacterPortraitTwo.transform, m_CharacterPortraitOne.transform);
	}

	public void SelectAnimationFinishedEvent()
	{
		// Whichever comes second, this event or the end of the load in Draft or Spawn, closes the
		// menu. If the load is still running, a small loading display covers the wait, and Draft
		// or Spawn hides it.
		m_SelectAnimationFinished = true;

		if (m_LoadFinished)
		{
			ZoopAnimation.StartZoop(gameObject, false);
		}
		else
		{
			// If we're still loading, fake loading until we're done.
			LoadingManager.Instance.ShowSmallLoad(0.6f);
		}
	}

	private void Initialize(List<Character> draftList)
	{
		// Only the replacement case has a countdown; the starting-team draft waits for a press
		// with no limit.
		m_WaitingForSelection = m_DeadCharacter != null;
		m_TimeLimit = GSProperties.ByIdAsFloat(TIME_LIMIT_PROPERTY);
		m_Timer = 0.0f;
		// Drawn once here so the bar and text show the full time before the first Update.
		UpdateTimer();

		LocUtil.AssignText(m_HeroesAvailableText, DraftDungeonManager.Instance.GetAvailableHeroCount() + " / " + BlitzHelper.currentUser.units.Count);

		GSDraftDungeonFloor floor = DraftDungeonManager.Instance.GetCurrentFloor();
		if (floor != null)
		{
			m_FloorNameText.text = LocUtil.Localize(floor.floorName, Localize.TermModification.ToUpper) + " " + LocUtil.Localize("TXT_UI_EventChallenge_Enemies", Localize.TermModification.ToUpper);
		}
		else
		{
			m_FloorNameText.text = Str.EMPTY;
		}

		// Every property icon is greyed first, then only affinities present among the enemies are
		// restored by clearing the material.
		foreach (Image opponentProp in m_OpponentProperties)
		{
			opponentProp.material = m_DesaturateMaterial;
		}
		// Light up icons for enemy properties.
		Dictionary<int, List<Character>> enemyGroups = DraftDungeonManager.Instance.GetEnemyGroups();
		foreach (List<Character> enemyGroup in enemyGroups.Values)
		{
			foreach (Character enemy in enemyGroup)
			{
				int index = PROPERTY_INDICES[enemy.affinity.ToLower()];
				m_OpponentProperties[index].material = null;
			}
		}

		// Set up the heroes portrait frames.
		m_Char1 = null;
		m_Char2 = null;

		// The two offered heroes are removed from the front of the caller's list, so each call
		// uses up to two candidates. If the list is empty, both buttons are greyed and disabled.
		if (draftList.Count > 0)
		{
			m_Char1 = draftList[0];
			draftList.RemoveAt(0);
		}
		if (draftList.Count > 0)
		{
			m_Char2 = draftList[0];
			draftList.RemoveAt(0);
		}

		if (m_Char1 == null)
		{
			m_CharacterPortraitOne.InitializeEmpty();
			m_SelectCharacterOneButton.interactable = false;
			UIDesaturater.SetDesaturated(m_SelectCharacterOneButton.gameObject, true);
		}
		else
		{
			m_CharacterPortraitOne.InitializeCharacter(m_Char1);
			m_SelectCharacterOneButton.interactable = true;
			UIDesaturater.SetDesaturated(m_SelectCharacterOneButton.gameObject, false);
		}
		
		if (m_Char2 == null)
		{
			m_CharacterPortraitTwo.InitializeEmpty();
			m_SelectCharacterTwoButton.interactable = false;
			UIDesaturater.SetDesaturated(m_SelectCharacterTwoButton.gameObject, true);
		}
		else
		{
			m_CharacterPortraitTwo.InitializeCharacter(m_Char2); 
			m_SelectCharacterTwoButton.interactable = true;
			UIDesaturater.SetDesaturated(m_SelectCharacterTwoButton.gameObject, false);
		}

		// The next two heroes are only previewed and stay in the list for the following call.
		if (draftList.Count > 0)
		{
			m_NextUp1.InitializeCharacter(draftList[0]);
			UIDesaturater.SetDesaturated(m_NextUp1.gameObject, false);
		}
		else
		{
			m_NextUp1.InitializeEmpty();
			UIDesaturater.SetDesaturated(m_NextUp1.gameObject, true);
		}
		if (draftList.Count > 1)
		{
			m_NextUp2.InitializeCharacter(draftList[1]);
			UIDesaturater.SetDesaturated(m_NextUp2.gameObject, false);
		}
		else
		{
			m_NextUp2.InitializeEmpty();
			UIDesaturater.SetDesaturated(m_NextUp2.gameObject, true);
		}

		ZoopAnimation.ForceZoop(m_CharacterPortraitOne.gameObject, true);
		ZoopAnimation.ForceZoop(m_CharacterPortraitTwo.gameObject, true);

		gameObject.SetActive(true);
	}

	private void PlaySelectAnimation(Transform selectedCharacterTransform, Transform discardedCharacterTransform)
	{
		m_SelectAnimationFinished = false;
		// The selected hero's animation runs from its portrait to the first empty team slot
		// recorded by the entry point; the discarded one starts from the other portrait.
		m_SelectedZingTarget.position = m_FirstEmptySlot.position;
		m_SelectedZinger.SetOriginPosition(selectedCharacterTransform.position);
		m_SelectedZinger.ResetEvent();
		m_DiscardedZinger.SetOriginPosition(discardedCharacterTransform.position);
		m_DiscardedZinger.ResetEvent();
		m_SelectedAnimationSequence.gameObject.SetActive(true);
	}

	private void SelectCharacter(Character selectedCharacter, Character discardedCharacter)
	{
		// Reached when the offered slot was empty.
		if (selectedCharacter == null)
		{
			Debug.LogError("menu_DraftDungeonBattleSelect.SelectCharacter: Trying to select a null character.");
			return;
		}

		// Ending the wait stops the timer from auto-picking again, and disabling both buttons
		// blocks a second pick while the first one loads.
		m_WaitingForSelection = false;
		m_SelectCharacterOneButton.interactable = false;
		m_SelectCharacterTwoButton.interactable = false;
		m_SelectedChar = selectedCharacter;

		m_SelectedCharacterPortrait1.InitializeCharacter(selectedCharacter);
		m_SelectedCharacterPortrait2.InitializeCharacter(selectedCharacter);
		if (discardedCharacter != null)
		{
			DraftDungeonManager.Instance.DiscardCharacter(discardedCharacter);
			m_DiscardedCharacterPortrait.InitializeCharacter(discardedCharacter);
		}
		else
		{
			m_DiscardedCharacterPortrait.InitializeEmpty();
		}
		
		// Cleared so Update starts polling the loader; once CharABM reports it is no longer
		// loading, Update applies the pick.
		m_LoadFinished = false;

		BattleManager.Instance().DownloadSingleCharacter(m_SelectedChar);
	}

	private void Draft()
	{
		// Draft runs only in the starting-team case, where m_DraftedCharacters was set.
		m_DraftedCharacters.Add(m_SelectedChar);
		DraftDungeonManager.Instance.DraftCharacter(m_SelectedChar);

		m_LoadFinished = true;
		if (m_SelectAnimationFinished)
		{
			LoadingManager.Instance.HideSmallLoad();
			ZoopAnimation.StartZoop(gameObject, false);
		}
	}

	private void Spawn()
	{
		// Puts the picked hero into battle in place of the dead one.
		BattleManager.Instance().SwapCharacter(m_SelectedChar, m_DeadCharacter);

		m_LoadFinished = true;
		if (m_SelectAnimationFinished)
		{
			LoadingManager.Instance.HideSmallLoad();
			ZoopAnimation.StartZoop(gameObject, false);
		}
	}

	private void UpdateTimer()
	{
		m_TimeLimitPanel.gameObject.SetActive(m_DeadCharacter != null);
		// Remaining time is clamped to 0..limit and rounded up to whole seconds. With a 30 s limit
		// and 12.4 s elapsed, the text shows 18 s and the bar is filled to 1 - 12.4/30, about
		// 0.59.
		LocUtil.AssignText(m_TimeLimitText, TimeStringConverter.SecToString(Mathf.CeilToInt(Mathf.Clamp(m_TimeLimit - m_Timer, 0.0f, m_TimeLimit)), TimeStringConverter.timeFormat.dayHourMinSec_Letters));
		m_TimeLimitBar.fillAmount = 1.0f - Mathf.Clamp01(m_Timer / m_TimeLimit);
	}

	private void Update()
	{
		// m_DeadCharacter decides which path applies the pick.
		if (!m_LoadFinished && !CharABM.Get().IsLoading())
		{
			m_LoadFinished = true;
			if (m_DeadCharacter == null)
			{
				Draft();
			}
			else
			{
				Spawn();
			}
		}

		if (m_WaitingForSelection)
		{
			// Unscaled time keeps the countdown running even when the game's time scale is slowed
			// or paused.
			m_Timer += Time.unscaledDeltaTime;
			UpdateTimer();
			// When time runs out, the pick is made as if its button were pressed. Adding the
			// epsilon lets char1 win ties, so equal powers such as 1000 and 1000 choose char1;
			// char2 wins only when it exists and is stronger.
			if (m_Timer > m_TimeLimit)
			{
				// With nothing on offer there is no pick to make, so the menu just closes.
				if (m_Char1 == null && m_Char2 == null)
				{
					// Clearing the wait flag stops this branch from repeating every frame once the
					// close has started.
					m_WaitingForSelection = false;
					ZoopAnimation.StartZoop(gameObject, false);
				}
				// If char1 power is larger, pick char1 first. Else, pick char2.
				else if (m_Char2 == null || (m_Char1 != null && m_Char1.displayPower + Util.EPSILON >= m_Char2.displayPower))
				{
					ButtonHero1();
				}
				else
				{
					ButtonHero2();
				}
			}
		}
	}
}
