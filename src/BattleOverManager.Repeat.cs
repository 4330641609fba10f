using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using ServerObjects;
using UnityEngine;
using UnityEngine.Events;
using BattleType = DB.QuestDB.BattleType;

/// <summary>
/// Routes the end of a battle or a flee to the handler for the current game mode, reports the
/// result to the server and shows the matching reward, post-run or defeat screen. Only one instance
/// is reachable at a time through Get().
/// </summary>
public class BattleOverManager : MonoBehaviour
{
	
	
	/// <summary>
	/// Set only after a successful PvE, daily dungeon or tower response, or after any raid
	/// response. Nothing here resets it to false.
	/// </summary>
	public bool BattleOverResponseReceived { get; private set; }

	
	/// <summary>
	/// Returns null before Awake has run and after OnDestroy.
	/// </summary>
	public static BattleOverManager Get()
	{
		return BattleOverManager.s_Singleton;
	}

	
	/// <summary>
	/// Builds only the reward UI that the current mode uses, so the other reward fields stay null.
	/// A handler for another mode would throw if it reached them. Every sequence starts hidden.
	/// </summary>
	public void Initialize()
	{
		this.m_BattleLostPanel.gameObject.SetActive(false);
		switch (BattleInitData.gameMode)
		{
		case GameMode.DraftDungeon:
			this.m_RewardSequenceWorldCanvas.gameObject.SetActive(true);
			this.m_DraftDungeonPostBattle = UnityEngine.Object.Instantiate<menu_DraftDungeonPostBattle>(this.m_DraftDungeonPostBattlePrefab);
			this.m_DraftDungeonPostRun = UnityEngine.Object.Instantiate<menu_DraftDungeonPostRun>(this.m_DraftDungeonPostRunPrefab);
			this.m_DraftDungeonPostBattle.gameObject.SetActive(false);
			this.m_DraftDungeonPostRun.gameObject.SetActive(false);
			this.m_DraftDungeonPostBattle.transform.SetParent(this.m_RewardSequenceWorldCanvas.transform, false);
			this.m_DraftDungeonPostRun.transform.SetParent(this.m_RewardSequenceWorldCanvas.transform, false);
			break;
		case GameMode.RaidEvent:
			this.m_RewardSequenceWorldCanvas.gameObject.SetActive(true);
			this.m_RewardSequenceRaidEvent = UnityEngine.Object.Instantiate<RewardSequenceRaidEvent>(this.m_RewardSequenceRaidEventPrefab);
			this.m_RewardSequenceRaidEvent.gameObject.SetActive(false);
			this.m_RewardSequenceRaidEvent.transform.SetParent(this.m_RewardSequenceWorldCanvas.transform, false);
			break;
		case GameMode.Tournament:
		case GameMode.Arena:
			this.m_RewardSequenceWorldCanvas.gameObject.SetActive(true);
			this.m_RewardSequencePVP = UnityEngine.Object.Instantiate<RewardSequencePVP2>(this.m_RewardSequencePVPPrefab);
			this.m_RewardSequencePVP.gameObject.SetActive(false);
			this.m_RewardSequencePVP.transform.SetParent(this.m_RewardSequenceWorldCanvas.transform, false);
			break;
		// The PvE sequence is parented to this object, not to the world canvas, which is why that
		// canvas is switched off here.
		default:
			this.m_RewardSequenceWorldCanvas.gameObject.SetActive(false);
			this.m_RewardSequencePVE = UnityEngine.Object.Instantiate<RewardSequencePVE>(this.m_RewardSequencePVEPrefab);
			this.m_RewardSequencePVE.gameObject.SetActive(false);
			this.m_RewardSequencePVE.transform.SetParent(base.transform, false);
			break;
		}
	}

	
	/// <summary>
	/// Only Arena reports a flee to the server, as a PvP loss. Tower and draft dungeon close their
	/// run state before entering the village. Every other mode leaves without a server call.
	/// </summary>
	public void Flee()
	{
		switch (BattleInitData.gameMode)
		{
		case GameMode.Tower:
			Singleton<TowerManager>.Instance.EndBattle(false, null);
			Singleton<PostBattleClearManager>.Instance.EnterVillage();
			break;
		case GameMode.DraftDungeon:
			Singleton<DraftDungeonManager>.Instance.FleeBattle();
			Singleton<PostBattleClearManager>.Instance.EnterVillage();
			break;
		case GameMode.Arena:
			this.PvPBattleOver(false, BattleManager.Instance().GetHeroTeam(), BattleManager.Instance().defeatedEnemies);
			break;
		default:
			Singleton<PostBattleClearManager>.Instance.EnterVillage();
			break;
		}
	}

	
	/// <summary>
	/// Runs when the draft dungeon week state changes. It only acts once the dungeon is locked: if
	/// the battle is already over it shows the run summary, otherwise it forces the battle to end
	/// as a loss.
	/// </summary>
	public void DraftDungeonWeekEnded()
	{
		if (Singleton<DraftDungeonManager>.Instance.IsLocked())
		{
			BattleUIManager.Instance().draftDungeonMenu.gameObject.SetActive(false);
			this.m_DraftDungeonPostBattle.gameObject.SetActive(false);
			if (BattleManager.IsBattleOver())
			{
				this.m_DraftDungeonPostRun.Initialize();
			}
			else
			{
				BattleManager.Instance().EndBattle(false);
			}
		}
	}

	
	/// <summary>
	/// The intro tutorial battle returns before lastBattleWon is recorded and before any result is
	/// sent or shown.
	/// </summary>
	private void BattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
	{
		BattleUIManager.Instance().BattleCleanUp();
		if (IntroTutorialManager.isIntroBattle)
		{
			return;
		}
		BattleInitData.lastBattleWon = playerWin;
		switch (BattleInitData.gameMode)
		{
		case GameMode.DailyDungeon:
			this.DailyDungeonBattleOver(playerWin, usedHeroes, defeatedEnemies);
			break;
		case GameMode.Tower:
			this.TowerBattleOver(playerWin, usedHeroes, defeatedEnemies);
			break;
		case GameMode.DraftDungeon:
			this.DraftDungeonBattleOver(playerWin, usedHeroes, defeatedEnemies);
			break;
		case GameMode.RaidEvent:
			this.RaidBattleOver(playerWin, usedHeroes, defeatedEnemies);
			break;
		case GameMode.Tournament:
			this.TournamentBattleOver(playerWin, usedHeroes, defeatedEnemies);
			break;
		case GameMode.Arena:
			this.PvPBattleOver(playerWin, usedHeroes, defeatedEnemies);
			break;
		default:
			this.PvEBattleOver(playerWin, usedHeroes, defeatedEnemies);
			break;
		}
	}

	
	/// <summary>
	/// Waits for the camera punch to finish before the post-battle menu opens. It then yields until
	/// the player closes that menu, so a caller can chain the next wave after it.
	/// </summary>
	public IEnumerator DraftDungeonWaveOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
	{
		Singleton<DraftDungeonManager>.Instance.CompleteBattle(BattleManager.Instance().characterManager.heroes, playerWin);
		while (CameraMovementController.Instance().IsInPunch())
		{
			yield return null;
		}
		BattleUIManager.CallBattleComplete(playerWin, BattleType.Draft, usedHeroes, defeatedEnemies, 0);
		this.m_DraftDungeonPostBattle.Initialize();
		while (this.m_DraftDungeonPostBattle.isActiveAndEnabled)
		{
			yield return null;
		}
		yield break;
	}

	
	private void DraftDungeonBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
	{
		Singleton<DraftDungeonManager>.Instance.CompleteBattle(BattleManager.Instance().characterManager.heroes, playerWin);
		BattleUIManager.CallBattleComplete(playerWin, BattleType.Draft, usedHeroes, defeatedEnemies, 0);
		// The per-battle menu only appears while the run can continue. A loss, a finished dungeon
		// or a locked week shows the run summary.
		if (playerWin && !Singleton<DraftDungeonManager>.Instance.IsDungeonComplete() && !Singleton<DraftDungeonManager>.Instance.IsLocked())
		{
			this.m_DraftDungeonPostBattle.Initialize();
		}
		else
		{
			this.m_DraftDungeonPostRun.Initialize();
		}
	}

	
	/// <summary>
	/// Sends one entry per hero and per enemy, with an hp ratio and total damage dealt. The
	/// position index is shared by a unit and its pet, so pet data can be matched back to the unit.
	/// </summary>
	private void PvPBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
	{
		List<object> heroData = new List<object>();
		List<object> enemyData = new List<object>();
		List<object> heroPetData = new List<object>();
		List<object> enemyPetData = new List<object>();
		Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>> heroDamage = QuestManager.Instance.GetDamageDealt(true);
		Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>> enemyDamage = QuestManager.Instance.GetDamageDealt(false);
		// Counts slots in the team order, so a hero with no pet leaves a gap in the pet positions.
		int index = 0;
		foreach (BattleCharacter character in usedHeroes)
		{
			// Example: 300 hp of 1200 max gives 0.25. A maxHP of 0 gives infinity or NaN.
			float hpRatio = character.character.hp / (float)character.character.maxHP;
			float damage = 0f;
			// Damage is matched by character id, not by reference, so every key with the same id
			// adds to the total.
			foreach (BattleCharacter battleCharacter in heroDamage.Keys)
			{
				if (battleCharacter.character.id == character.character.id)
				{
					foreach (BattleCharacter target in heroDamage[battleCharacter].Keys)
					{
						damage += (float)heroDamage[battleCharacter][target];
					}
				}
			}
			heroData.Add(new
			{
				classID = character.character.classID,
				level = character.character.level,
				hpRatio = hpRatio,
				displayPower = Mathf.RoundToInt(character.character.displayPower),
				damage = damage,
				rank = character.character.rank,
				position = index,
				awakenedLevel = character.character.awakenedLevel
			});
			Pet activePet = character.character.activePet;
			if (activePet != null)
			{
				heroPetData.Add(new
				{
					itemId = activePet.itemID,
					unitId = activePet.unitID,
					lvl = activePet.level,
					primaryStat = activePet.primaryStat,
					secondaryStat = activePet.secondaryStat,
					tertiaryStat = activePet.tertiaryStat,
					position = index
				});
			}
			index++;
		}
		// The enemy position restarts at 0 and runs across all enemy waves in order. For example,
		// two waves of three enemies give positions 0 to 5.
		index = 0;
		foreach (Character[] characters in BattleInitData.enemies)
		{
			foreach (Character enemy in characters)
			{
				float damage = 0f;
				foreach (BattleCharacter battleCharacter in enemyDamage.Keys)
				{
					if (battleCharacter.character.id == enemy.id)
					{
						foreach (BattleCharacter target in enemyDamage[battleCharacter].Keys)
						{
							damage += (float)enemyDamage[battleCharacter][target];
						}
					}
				}
				float hpRatio = enemy.hp / (float)enemy.maxHP;
				enemyData.Add(new
				{
					classID = enemy.classID,
					level = enemy.level,
					hpRatio = hpRatio,
					displayPower = Mathf.RoundToInt(enemy.displayPower),
					damage = damage,
					rank = enemy.rank,
					position = index
				});
				Pet activePet = enemy.activePet;
				if (activePet != null)
				{
					enemyPetData.Add(new
					{
						itemId = activePet.itemID,
						unitId = activePet.unitID,
						lvl = activePet.level,
						primaryStat = activePet.primaryStat,
						secondaryStat = activePet.secondaryStat,
						tertiaryStat = activePet.tertiaryStat,
						position = index
					});
				}
				index++;
			}
		}
		ServerManager.Instance.SendMSG_pvpEndMatch(BattleInitData.pvpID, BattleInitData.pvpOpponentData.userID, playerWin, heroData, enemyData, defeatedEnemies, null, BattleInitData.pvpOpponentData.guildName, BattleInitData.pvpOpponentData.guildFlag, heroPetData, enemyPetData, delegate(ServerObj_Response resp)
		{

            // A failed or missing response skips the rewards and sends the player to the village
            // once the brawl handler finishes.
            if (resp == null || !resp.success)
			{
				Singleton<BrawlManager>.Instance.HandleNullBrawlResponse(delegate ()
				{
					Singleton<PostBattleClearManager>.Instance.EnterVillage();
				});
			}
			else
			{
				BattleOverData.AddRewardsFromResponse(resp);
				// The raw response is kept so the PvP menu can show rewards not granted during the
				// battle-end sequence.
				if (RewardSequencePVP2.HasNonBattleEndItems(resp) || resp.keysAdded != null || resp.curAdded != null)
				{
					PlayerPrefs.SetString(menu_Pvp.UNCOLLECTED_REWARDS_JSON_KEY, resp.rawJson);
				}
				if (playerWin)
				{
					BattleManager.RewardsReceived(resp, playerWin);
				}

				BlitzHelper.currentUser.pvpDailyKills = resp.pvpDayKills;
				// The reward sequence only plays once the player has reached the pvp unlock level
				// and a brawl is returned. Otherwise nothing here leaves the battle scene.
				int level = GSLevelUnlock.ByFeature("pvp");
				if (BlitzHelper.currentUser.GetLevel() >= level)
				{
					Singleton<BrawlManager>.Instance.GetBrawl(delegate(Brawl brawl)
					{
						if (brawl != null)
						{
							BattleUIManager.Instance().FadeOutBattleUI();
							this.m_RewardSequencePVP.PlaySequence(resp, brawl, playerWin);
						}
					}, null, true);
				}
				if (SingletonWithoutMonoBehaviour<SocialManager>.Instance.authenticationSuccessful)
				{
					SingletonWithoutMonoBehaviour<SocialManager>.Instance.ReportPVPScore();
				}
				BattleUIManager.CallBattleComplete(playerWin, BattleType.PVP, usedHeroes, defeatedEnemies, 0);
				Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, null, 0);

				// After a placement win, adds only the first placement key the user does not yet
				// have, so each win moves one step through the placement series.
				if (BattleInitData.pvpFaked && playerWin)
				{
					for (int i = 0; i < PvpDB.s_PlacementMatchkeys.Length; i++)
					{
						if (!BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[i]))
						{
							ServerManager.Instance.SendMSG_addKey(PvpDB.s_PlacementMatchkeys[i], true);
							break;
						}
					}
				}
			}
			return;
		});
		// Cleared right after the request is sent, before the response callback runs.
		BattleInitData.potentialOpponentsData = null;
	}

	
	private void TournamentBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
	{
		// A failed or missing response shows an error popup and sends the player to the village.
		ServerManager.Instance.SendMSG_tournamentEndMatch(BattleInitData.pvpOpponentData.userID, playerWin, defeatedEnemies.Count, delegate(ServerObj_Response resp)
		{
			if (resp == null || !resp.success)
			{
				PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_ErrorCompletingBattle, ScriptLocalization.TXT_SCRIPTS_Connection_IssueFinalizingBattle, delegate ()
				{
					Singleton<PostBattleClearManager>.Instance.EnterVillage();
				});
				return;
			}
			BattleOverData.AddRewardsFromResponse(resp);
			if (playerWin)
			{
				BattleManager.RewardsReceived(resp, playerWin);
			}
			BattleUIManager.CallBattleComplete(playerWin, BattleType.Tournament, usedHeroes, defeatedEnemies, 0);
			Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, null, 0);
			BattleUIManager.Instance().FadeOutBattleUI();
			this.m_RewardSequencePVP.PlayTournamentSequence(resp, playerWin);
		});
	}

	
	private void RaidBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
	{
		// A raid is always reported and rewarded as a win, whatever the battle result. Raid
		// progress is carried by the wave and the boss damage.
		playerWin = true;
		ServerManager.Instance.SendMSG_battleOver(playerWin, usedHeroes, defeatedEnemies, BattleManager.Instance().currentWave, delegate(ServerObj_Response resp)
		{
			this.BattleOverResponseReceived = true;
			BattleOverData.AddRewardsFromResponse(resp);
			if (playerWin)
			{
				BattleManager.RewardsReceived(resp, playerWin);
			}
			BattleUIManager.CallBattleComplete(playerWin, BattleType.Raid, usedHeroes, defeatedEnemies, 0);
			Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, null, 0);
			BattleUIManager.Instance().FadeOutBattleUI();
			this.m_RewardSequenceRaidEvent.PlaySequence(resp);
		}, BattleManager.Instance().GetBossDamageDealt());
	}

	
	/// <summary>
	/// On a loss, the result is sent only after the defeat model has loaded. Battle tests skip all
	/// reporting. A battle id of 0 reports nothing on a win, and on a loss only the server call
	/// from the defeat sequence is made.
	/// </summary>
	private void PvEBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
	{
		if (playerWin)
		{
			InvasionEvent.BattleComplete();
			BattleUIManager.Instance().FadeOutCombatUI(null);
		}
		else
		{
			this.StartDefeatSequence(delegate
			{
				ServerManager.Instance.SendMSG_battleOver(playerWin, usedHeroes, defeatedEnemies, BattleManager.Instance().currentWave, new Action<ServerObj_Response>(this.DefeatedComplete), 0f);
			});
		}
		if (BattleInitData.isBattleTest)
		{
			Singleton<PostBattleClearManager>.Instance.EnterVillage();
		}
		else if (BattleInitData.GetBattleID() != 0)
		{
			if (playerWin)
			{
				// The win key is stored only the first time a known battle is beaten.
				if (BattleDB.s_Battles.ContainsKey(BattleInitData.GetBattleID()) && !BattleInitData.battleHasBeenBeatenBefore)
				{
					PlayerPrefs.SetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, BattleDB.s_Battles[BattleInitData.GetBattleID()].winKey);
				}
				ServerManager.Instance.SendMSG_battleOver(playerWin, usedHeroes, defeatedEnemies, BattleManager.Instance().currentWave, delegate(ServerObj_Response resp)
				{
					base.StartCoroutine(this.BattleOverCoroutine(playerWin, usedHeroes, defeatedEnemies, resp, false));
				}, 0f);
			}
			else
			{
				Singleton<AnalyticsManager>.Instance.DoBattleEnd(null, playerWin, null, 0);
			}
		}
	}

	
	private void DailyDungeonBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
	{
		if (playerWin)
		{
			BattleUIManager.Instance().FadeOutCombatUI(null);
			Singleton<DailyDungeonManager>.Instance.EndBattle(playerWin, delegate(ServerObj_Response resp)
			{
				Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, null, 0);
				base.StartCoroutine(this.BattleOverCoroutine(playerWin, usedHeroes, defeatedEnemies, resp, true));
			});
		}
		else
		{
			Singleton<AnalyticsManager>.Instance.DoBattleEnd(null, playerWin, null, 0);
			this.StartDefeatSequence(delegate
			{
				Singleton<DailyDungeonManager>.Instance.EndBattle(playerWin, new Action<ServerObj_Response>(this.DefeatedComplete));
			});
		}
	}

	
	private void TowerBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
	{
		// The tower floor counts as skipped when the floor in progress is the skip floor. The
		// context is only used for analytics.
		bool isSkippedFloor = Singleton<TowerManager>.Instance.InProgressFloorIndex == Singleton<TowerManager>.Instance.SkipFloorIndex;
		string context = null;
		if (isSkippedFloor)
		{
			context = "skipped";
		}
		else
		{
			context = "normal";
		}
		if (playerWin)
		{
			BattleUIManager.Instance().FadeOutCombatUI(null);

			Singleton<TowerManager>.Instance.EndBattle(playerWin, delegate(ServerObj_Response resp)
			{
				Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, context, 0);
				base.StartCoroutine(this.BattleOverCoroutine(playerWin, usedHeroes, defeatedEnemies, resp, true));
			});
		}
		else
		{
			BattleUIManager.Instance().FadeOutBattleOptions();
			Singleton<AnalyticsManager>.Instance.DoBattleEnd(null, playerWin, context, 0);
			this.StartDefeatSequence(delegate
			{
				Singleton<TowerManager>.Instance.EndBattle(playerWin, delegate(ServerObj_Response resp)
				{
					this.DefeatedComplete(resp);
				});
			});
		}
	}

	
	/// <summary>
	/// A failed response shows an error popup and leaves through flee or the village.
	/// BattleOverResponseReceived then stays false, and no rewards are set up.
	/// </summary>
	private IEnumerator BattleOverCoroutine(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies, ServerObj_Response resp = null, bool modifiedAnalytics = false)
	{
		if (resp == null || !resp.success)
		{
			Debug.LogError((resp == null) ? "BattleUIManager.BattleOverCoroutine: Null battle over response." : "BattleUIManager.BattleOverCoroutine: Battle over server call returned success false.");
			PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_ErrorCompletingBattle, ScriptLocalization.TXT_SCRIPTS_Connection_IssueFinalizingBattle, delegate ()
			{
				if (BattleUIManager.Instance().battleOptionsMenu != null)
				{
					BattleUIManager.Instance().battleOptionsMenu.FleeNoQuestionsAsked();
				}
				else
				{
					Singleton<PostBattleClearManager>.Instance.EnterVillage();
				}
			});
		}
		else
		{
			BattleOverData.AddRewardsFromResponse(resp);
			this.m_RewardSequencePVE.Setup(resp);
			BattleUIManager.CallBattleComplete(playerWin, BattleType.PVE, usedHeroes, defeatedEnemies, BattleInitData.zoneID);
			if (!modifiedAnalytics)
			{
				Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, null, 0);
			}
			this.BattleOverResponseReceived = true;
		}
		yield break;
	}

	
	private void StartDefeatSequence(Action onModelLoaded)
	{
		BattleUIManager.Instance().FadeOutCombatUI(delegate ()
		{
			base.StartCoroutine(this.DefeatedWait(onModelLoaded));
		});
	}

	
	/// <summary>
	/// The defeat panel and model appear only after the battle scene has fully unloaded.
	/// onModelLoaded runs even when the model fails to load.
	/// </summary>
	private IEnumerator DefeatedWait(Action onModelLoaded)
	{
		if (this.m_DefeatSequenceCanvas != null)
		{
			this.m_DefeatSequenceCanvas.SetActive(true);
		}
		AsyncOperation unloader = BattleManager.Instance().CleanUp(true);
		while (!unloader.isDone)
		{
			yield return null;
		}
		ZoopAnimation.StartZoop(this.m_BattleLostPanel.gameObject, true, null);
		MenuModelLoader.Load3DModel(1012, Camera.main.transform, new Vector3(0f, -1.72f, 24f), Quaternion.Euler(0f, 180f, 0f), 1f, Camera.main, base.gameObject, delegate(GameObject go)
		{
			if (go)
			{
				go.transform.localScale = new Vector3(0.27f, 0.27f, 0.27f);
			}
			onModelLoaded.Invoke();
		}, false, -1f);
		yield break;
	}

	
	/// <summary>
	/// A failed or null response leaves the defeat sequence without setup.
	/// </summary>
	private void DefeatedComplete(ServerObj_Response resp)
	{
		Debug.Log((resp != null) ? resp.ToString() : "null");
		if (resp != null && resp.success)
		{
			this.m_DefeatSequence.Setup(resp);
		}
	}

	
	/// <summary>
	/// Handlers are attached here and detached in OnDestroy. The week-end action is only removed if
	/// the draft dungeon manager still exists at teardown.
	/// </summary>
	private void Awake()
	{
		BattleOverManager.s_Singleton = this;
		BattleManager.onBattleOver += this.BattleOver;
		Singleton<DraftDungeonManager>.Instance.AddWeekStateChangedAction(new Action(this.DraftDungeonWeekEnded));
	}

	
	private void OnDestroy()
	{
		BattleOverManager.s_Singleton = null;
		this.m_RewardSequencePVE = null;
		this.m_RewardSequencePVP = null;
		this.m_RewardSequenceRaidEvent = null;
		this.m_DraftDungeonPostBattle = null;
		this.m_DraftDungeonPostRun = null;
		BattleManager.onBattleOver -= this.BattleOver;
		if (Singleton<DraftDungeonManager>.Exists)
		{
			Singleton<DraftDungeonManager>.Instance.RemoveWeekStateChangedAction(new Action(this.DraftDungeonWeekEnded));
		}
	}

	
	[SerializeField]
	private GameObject m_RewardSequenceWorldCanvas;

	
	[SerializeField]
	private GameObject m_DefeatSequenceCanvas;

	
	[SerializeField]
	private RewardSequencePVE m_RewardSequencePVEPrefab;

	
	[SerializeField]
	private RewardSequencePVP2 m_RewardSequencePVPPrefab;

	
	[SerializeField]
	private RewardSequenceRaidEvent m_RewardSequenceRaidEventPrefab;

	
	[SerializeField]
	private menu_DraftDungeonPostBattle m_DraftDungeonPostBattlePrefab;

	
	[SerializeField]
	private menu_DraftDungeonPostRun m_DraftDungeonPostRunPrefab;

	
	[SerializeField]
	private DefeatSequence m_DefeatSequence;

	
	[SerializeField]
	private RectTransform m_BattleLostPanel;

	
	private RewardSequencePVE m_RewardSequencePVE;

	
	private RewardSequencePVP2 m_RewardSequencePVP;

	
	private RewardSequenceRaidEvent m_RewardSequenceRaidEvent;

	
	private menu_DraftDungeonPostBattle m_DraftDungeonPostBattle;

	
	private menu_DraftDungeonPostRun m_DraftDungeonPostRun;

	
	private static BattleOverManager s_Singleton;
}
