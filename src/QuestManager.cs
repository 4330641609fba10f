using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The player's daily goals and achievements (BlitzHelper.currentUser.activeQuests): which ones the
// player has not seen yet, and the damage dealt in the current battle for the damage goals.
public class QuestManager : Singleton<QuestManager>
{
	private const string SEEN_QUESTS_PREFKEY = "SeenQuestIDs";

	public delegate void questsUpdated(List<ActiveQuest> newQuests);
	public static event questsUpdated onQuestsUpdated;
	public delegate void questsViewed();
	public static event questsViewed onQuestsViewed;

	private HashSet<int> m_SeenQuestIDs;

	// Damage of the current battle: by the hero team's dealers and by the other team's, per target.
	private Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>> m_HeroDamage = new Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>>();
	private Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>> m_EnemyDamage = new Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>>();

	// After login: reads which quests the player has seen and tells the listeners of the new ones.
	public void Init()
	{
		m_SeenQuestIDs = null;
		UpdateNotifications(GetNewQuests());
	}

	public List<ActiveQuest> GetNewQuests()
	{
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.activeQuests == null)
		{
			return new List<ActiveQuest>();
		}
		HashSet<int> seen = SeenQuestIDs();
		return BlitzHelper.currentUser.activeQuests.Where(q => !seen.Contains(q.ID)).ToList();
	}

	// The daily goal that the tip banner shows: the unfinished one first in display order.
	public ActiveQuest GetNextDailyTipQuest()
	{
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.activeQuests == null)
		{
			return null;
		}
		return BlitzHelper.currentUser.activeQuests
			.Where(q => string.IsNullOrEmpty(q.achievementID) && !q.IsComplete() && q.GetQuestData() != null)
			.OrderBy(q => q.GetQuestData().displayPriority)
			.FirstOrDefault();
	}

	public void UpdateNotifications(List<ActiveQuest> newQuests)
	{
		if (onQuestsUpdated != null)
		{
			onQuestsUpdated(newQuests);
		}
	}

	// Marks the quests of that category (daily goals or achievements; all for null) as seen.
	public void MarkQuestsSeen(AlertManager.AlertCategory? category = null)
	{
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.activeQuests == null)
		{
			return;
		}
		HashSet<int> seen = SeenQuestIDs();
		foreach (ActiveQuest quest in BlitzHelper.currentUser.activeQuests)
		{
			bool isAchievement = !string.IsNullOrEmpty(quest.achievementID);
			if (category == null
				|| (category == AlertManager.AlertCategory.Achievement && isAchievement)
				|| (category == AlertManager.AlertCategory.DailyGoal && !isAchievement))
			{
				seen.Add(quest.ID);
			}
		}
		BlitzPlayerPrefs.SetString(SEEN_QUESTS_PREFKEY, string.Join(",", seen));
		if (onQuestsViewed != null)
		{
			onQuestsViewed();
		}
	}

	// Joining a guild can complete goals: the goals are fetched again.
	public void OnGuildJoinedOrCreated()
	{
		RefreshQuestList();
	}

	// A battle is starting: its damage is counted from nothing.
	public void WatchBattle()
	{
		ClearDamageData();
	}

	public void OnDamageApplied(BattleCharacter caster, BattleCharacter target, int amount)
	{
		if (caster == null || target == null)
		{
			return;
		}
		Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>> damage = caster.isHeroTeam ? m_HeroDamage : m_EnemyDamage;
		Dictionary<BattleCharacter, int> byTarget;
		if (!damage.TryGetValue(caster, out byTarget))
		{
			byTarget = new Dictionary<BattleCharacter, int>();
			damage[caster] = byTarget;
		}
		int dealt;
		byTarget.TryGetValue(target, out dealt);
		byTarget[target] = dealt + amount;
	}

	// Damage dealt by the hero team (true) or by the other team (false), by dealer and target.
	public Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>> GetDamageDealt(bool heroTeam)
	{
		return heroTeam ? m_HeroDamage : m_EnemyDamage;
	}

	public int GetDamageRecieved(BattleCharacter target)
	{
		int total = 0;
		foreach (Dictionary<BattleCharacter, int> byTarget in m_HeroDamage.Values.Concat(m_EnemyDamage.Values))
		{
			int dealt;
			if (byTarget.TryGetValue(target, out dealt))
			{
				total += dealt;
			}
		}
		return total;
	}

	public void ClearDamageData()
	{
		m_HeroDamage.Clear();
		m_EnemyDamage.Clear();
	}

	// Quick looting and guild donations can complete goals: the goals are fetched again.
	public void OnBattleQuickLooted(int battleID)
	{
		RefreshQuestList();
	}

	public void OnGuildDonated()
	{
		RefreshQuestList();
	}

	// Friend coins and friend requests sent, a side quest finished and a brawl's end (the player's
	// zero-based place) can complete goals too: the goals are fetched again.
	public void CheckForFriendCoinGoal()
	{
		RefreshQuestList();
	}

	public void CheckForFriendRequestGoal()
	{
		RefreshQuestList();
	}

	public void OnSideQuestComplete(ServerObjects.UserSideQuest userSideQuest)
	{
		RefreshQuestList();
	}

	public void BrawlEnded(int playerIndex)
	{
		RefreshQuestList();
	}

	// Potions given to a hero and pets upgraded can complete goals as well.
	public void PotionsConsumed(Character character, int potionCount)
	{
		RefreshQuestList();
	}

	public void OnPetUpgraded(Pet pet, int upgradeCount)
	{
		RefreshQuestList();
	}

	public delegate void questCollected(ActiveQuest activeQuest);
	public static event questCollected onQuestCollected;

	// The daily goals that show: those with goal data whose time has not run out.
	public List<ActiveQuest> GetVisibleQuests()
	{
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.activeQuests == null)
		{
			return new List<ActiveQuest>();
		}
		return BlitzHelper.currentUser.activeQuests.Where(q => string.IsNullOrEmpty(q.achievementID) && q.IsVisible()).ToList();
	}

	// The achievements that show: those with achievement data.
	public List<ActiveQuest> GetVisibleAchievements()
	{
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.activeQuests == null)
		{
			return new List<ActiveQuest>();
		}
		return BlitzHelper.currentUser.activeQuests.Where(q => !string.IsNullOrEmpty(q.achievementID) && q.GetQuestData() != null).ToList();
	}

	// Fetches the goals again (the reply holds them all), tells the listeners of new ones, then
	// hands those on.
	public void RefreshQuestList(Action<List<ActiveQuest>> onRefreshed = null)
	{
		ServerManager.Instance.SendMSG_getDailyQuests(response =>
		{
			TakeQuests(response);
			List<ActiveQuest> newQuests = GetNewQuests();
			UpdateNotifications(newQuests);
			if (onRefreshed != null)
			{
				onRefreshed(newQuests);
			}
		});
	}

	// A successful goal reply holds the player's goals; none comes as null (the game reads [] as null).
	private void TakeQuests(ServerObjects.ServerObj_Response response)
	{
		if (response != null && response.success && BlitzHelper.currentUser != null)
		{
			BlitzHelper.currentUser.activeQuests = response.activeQuests ?? new ActiveQuest[0];
		}
	}

	// Claims the goal's rewards; the listeners hear of it before the caller gets the response.
	public void CollectQuest(ActiveQuest activeQuest, Action<ServerObjects.ServerObj_Response> onCollected)
	{
		ServerManager.Instance.SendMSG_claimQuestReward(activeQuest.ID, response =>
		{
			TakeQuests(response);
			if (onQuestCollected != null)
			{
				onQuestCollected(activeQuest);
			}
			if (onCollected != null)
			{
				onCollected(response);
			}
		});
	}

	public void RemoveQuest(ActiveQuest activeQuest)
	{
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.activeQuests == null)
		{
			return;
		}
		BlitzHelper.currentUser.activeQuests = BlitzHelper.currentUser.activeQuests.Where(q => q != activeQuest).ToArray();
	}

	// Sets the progress of the given goals here and on the server.
	public void TutorialProgressActiveQuests(Dictionary<ActiveQuest, int> progress)
	{
		List<ServerManager.GoalProgressObj> goals = new List<ServerManager.GoalProgressObj>();
		foreach (KeyValuePair<ActiveQuest, int> pair in progress)
		{
			pair.Key.progress = pair.Value;
			goals.Add(new ServerManager.GoalProgressObj(pair.Key.ID, pair.Value));
		}
		ServerManager.Instance.SendMSG_setDailyGoalProgress(goals.ToArray());
	}

	private HashSet<int> SeenQuestIDs()
	{
		if (m_SeenQuestIDs == null)
		{
			m_SeenQuestIDs = new HashSet<int>();
			string saved = BlitzPlayerPrefs.GetString(SEEN_QUESTS_PREFKEY, string.Empty);
			foreach (string id in saved.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int questID;
				if (int.TryParse(id, out questID))
				{
					m_SeenQuestIDs.Add(questID);
				}
			}
		}
		return m_SeenQuestIDs;
	}
}
