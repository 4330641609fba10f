/*
 * Keeps each player's achievement progress and the list of still-open achievements offered as
 * quests. The data is loaded once from Social achievements, or built empty when the player is not
 * authenticated. LoadPlayerAchievementProgress must finish before RecordProgress or
 * GetActiveAchievementsAsQuests return real data. Its callback first creates both collections,
 * then fills them from network records, then adds any static GSAchievement the network did not
 * return at zero progress. RecordProgress adds percentage progress locally, marks completion at
 * 100, drops the completed entry from the quest list, and reports the new percentage to Social
 * when authenticated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public partial class AchievementManager : Singleton<AchievementManager> {
    /// <summary>
    /// Both collections are created together by LoadedPlayerAchievementProgress, so this turns true
    /// only after a load callback has run.
    /// </summary>
    public bool IsPlayerProgressLoaded() {
        return m_PlayerAchievementProgress != null && m_PlayerActiveAchievementQuests != null;
    }
    public void LoadPlayerAchievementProgress() {
        // The flag blocks a second load while one is pending. LoadedPlayerAchievementProgress
        // clears it, so a later call reloads and replaces both collections.
        if (m_LoadingPlayerAchievementProgress) { return; }
        m_LoadingPlayerAchievementProgress = true;
        if (SocialManager.Instance.authenticationSuccessful) {
            Social.LoadAchievements(LoadedPlayerAchievementProgressAndroid);
        }
        else {
            // With no authenticated user, an empty array runs the same callback at once, giving
            // every static achievement zero progress.
            LoadedPlayerAchievementProgressAndroid(new IAchievement[0]);
        }
    }
    public List<ActiveQuest> GetActiveAchievementsAsQuests() {
        if (!IsPlayerProgressLoaded()) {
            return new List<ActiveQuest>();
        }
        // Returns the manager's own list, so changes made by a caller alter the active quests.
        return m_PlayerActiveAchievementQuests;
    }
    public void RecordProgress(string achievementID, int progress) {
        if (!IsPlayerProgressLoaded()) {
            Debug.LogError("AchievementManager.RecordProgress: Users progress has not been loaded.");
            return;
        }
        // An ID not in the dictionary throws KeyNotFoundException.
        global::Achievement playerAchievement = m_PlayerAchievementProgress[achievementID];
        if (playerAchievement.completed) {
            return;
        }
        // A count is turned into a share of num and added to the stored percentage. With num 10,
        // three calls of 3 give 30, 60 and 90, and a fourth reaches 120, which is clamped to 100
        // and completes it. Zero or negative counts return unchanged.
        float percentProgress = ((float)progress / playerAchievement.num) * 100f;
        if (percentProgress <= 0) { return; }
        playerAchievement.percentProgress = playerAchievement.percentProgress + percentProgress;
        // EPSILON lets float sums such as three thirds of 100 count as complete.
        if (playerAchievement.percentProgress >= 100f - Core.Util.EPSILON) {
            playerAchievement.percentProgress = 100f;
            playerAchievement.completed = true;
            // Remove from local active quests.
            for (int i = 0, l = m_PlayerActiveAchievementQuests.Count; i < l; i++) {
                if (Core.Str.Equals(m_PlayerActiveAchievementQuests[i].achievementID, playerAchievement.id)) {
                    m_PlayerActiveAchievementQuests.RemoveAt(i);
                    break;
                }
            }
            Debug.Log("AchievementManager.RecordProgress: Recording achievement \"" + playerAchievement.name + "\" with ID \"" + playerAchievement.id + "\" completed.");
        }
        else {
            Debug.Log("AchievementManager.RecordProgress: Recording progress " + playerAchievement.percentProgress + "% for achievement \"" + playerAchievement.name + "\" with ID \"" + playerAchievement.id + "\".");
        }
        // Only authenticated players report to Social; otherwise the change stays in the local
        // dictionary.
        if (SocialManager.Instance.authenticationSuccessful) {
            // Record progress in network.
            Social.ReportProgress(playerAchievement.id, playerAchievement.percentProgress, ProgressRecorded);
        }
    }
    void LoadedPlayerAchievementProgress() {
        m_LoadingPlayerAchievementProgress = false;
        m_PlayerAchievementProgress = new Dictionary<string, global::Achievement>(GSAchievement.data.Count);
        m_PlayerActiveAchievementQuests = new List<ActiveQuest>(GSAchievement.data.Count);
    }
    void LoadedPlayerAchievementProgressAndroid(IAchievement[] recordedAchievementProgress) {
        // Load empty progress for all achievements.
        LoadedPlayerAchievementProgress();
        // Copy over the network achievement progress.
        string debugMessage = "AchievementManager.LoadedPlayerAchievementProgress(Android):";
        for (int i = 0; i < recordedAchievementProgress.Length; i++) {
            if (recordedAchievementProgress[i] == null || recordedAchievementProgress[i].hidden) { continue; }
            GSAchievement staticAchievement = GSAchievement.ByID(recordedAchievementProgress[i].id);
            if (staticAchievement == null) { continue; }
            global::Achievement achievement = global::Achievement.FromStaticAchievement(staticAchievement, (float)recordedAchievementProgress[i].percentCompleted, recordedAchievementProgress[i].completed);
            // Add throws if the network returns the same ID twice.
            m_PlayerAchievementProgress.Add(achievement.id, achievement);
            if (!achievement.completed) {
                m_PlayerActiveAchievementQuests.Add(global::Achievement.ActiveQuestFromAchievement(achievement));
            }
            debugMessage += ("\n " + achievement.name + "(" + achievement.id + ") percentProgress: " + achievement.percentProgress + " completed: " + achievement.completed);
        }
        // Check for any missing achievements still in the game published (e.q on network they didn't completed any tasks to get it authenticated there).
        foreach (GSAchievement staticAchievement in GSAchievement.data.Values) {
            // Static achievements without a network record, such as ones never started, get zero
            // progress and an active quest.
            if (m_PlayerAchievementProgress.ContainsKey(staticAchievement.id)) { continue; }
            global::Achievement achievement = global::Achievement.FromStaticAchievement(staticAchievement, 0f, false);
            m_PlayerAchievementProgress.Add(achievement.id, achievement);
            m_PlayerActiveAchievementQuests.Add(global::Achievement.ActiveQuestFromAchievement(achievement));
            debugMessage += ("\n " + achievement.name + "(" + achievement.id + ") percentProgress: " + achievement.percentProgress + " completed: " + achievement.completed);
        }
        Debug.Log(debugMessage);
    }
    /// <summary>
    /// Callback for Social.ReportProgress; the body takes no action on the result.
    /// </summary>
    void ProgressRecorded(bool success) {
    }
}
