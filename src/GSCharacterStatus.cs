/*
 * Holds per-character state entries with start and end times from shared static data, grouped
 * lazily by characterID into a cache. Lookups rebuild that cache when it is empty and test each
 * entry against the current database time, so only entries whose window contains now count as
 * active. Clearing the static cache empties the grouping, and the next lookup regroups from fresh
 * data. A separate PlayerPrefs flag per entry id records whether the player has seen it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class GSCharacterStatus : GSStaticData<GSCharacterStatus> {
    public string characterID;
    public HeroState characterState;
    public DateTime startTime;
    public DateTime endTime;
    public bool overrideEnable;

    /// <summary>
    /// Maps a characterID to all of its entries, in data order; filled on demand, never added to
    /// piecemeal.
    /// </summary>
    static Dictionary<string, List<GSCharacterStatus>> s_ByCharacterID = 
        new Dictionary<string, List<GSCharacterStatus>>();

    public static List<GSCharacterStatus> GetActiveStatusesForAllCharacters() {
        // With no data the grouping stays empty, so it is rebuilt on every call.
        if (s_ByCharacterID == null || (s_ByCharacterID != null && s_ByCharacterID.Count < 1)) {
            s_ByCharacterID = GSStaticData<GSCharacterStatus>.data.Values.
                GroupBy(x => x.characterID, x => x).
                ToDictionary(x => x.Key, x => x.ToList());
        }
        List<GSCharacterStatus> activeStatuses = new List<GSCharacterStatus>();
        foreach (List<GSCharacterStatus> statusList in s_ByCharacterID.Values) {
            foreach(GSCharacterStatus statusItem in statusList) {
                // The current time is fetched again for each entry, so one scan can straddle a
                // clock tick.
                if (GameUtil.isDateWithin(DBTimeHelper.GetCurrentDBDateTime(), statusItem.startTime, statusItem.endTime)) {
                    activeStatuses.Add(statusItem);
                }
            }
        }
        return activeStatuses;

    }
    
    public static List<GSCharacterStatus> GetByCharacterID(string charID) {
        if (s_ByCharacterID.Count <= 0) {
            s_ByCharacterID = GSStaticData<GSCharacterStatus>.data.Values.
                GroupBy(x => x.characterID, x => x).
                ToDictionary(x => x.Key, x => x.ToList());

        }
        if (s_ByCharacterID.ContainsKey(charID)) {
            // Returns the cached list itself, not a copy.
            return s_ByCharacterID[charID];
        } else {
            return null;
        }
    }
	
    // returns it if it's not expired
    public static HeroState GetCharacterStateIfActive(string charID) {
        List<GSCharacterStatus> statuses = GetByCharacterID(charID);
        if (statuses != null) {
            // Entries are checked in data order, so if windows overlap the first active one wins.
            foreach (GSCharacterStatus status in statuses) {
                if (GameUtil.isDateWithin(DBTimeHelper.GetCurrentDBDateTime(), status.startTime, status.endTime)) {
                    return status.characterState;
                }
            }
        }
        // None covers both an unknown characterID and a character with no active entry.
        return HeroState.None;
    }

    // returns it if it's not expired
    public static GSCharacterStatus GetGSCharacterStatusIfActive(string charID) {
        List<GSCharacterStatus> statuses = GetByCharacterID(charID);
        if (statuses != null) {
            foreach (GSCharacterStatus status in statuses) {
                if (GameUtil.isDateWithin(DBTimeHelper.GetCurrentDBDateTime(), status.startTime, status.endTime)) {
                    return status;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Concatenated with the entry id, so each entry gets its own key; for example, id 7 gives the
    /// prefix followed by 7.
    /// </summary>
    static string s_StaticID = "GSCharacterStatus_PlayerPrefs_Status_ID_";
    public static bool HasPlayerSeenThisStatus(GSCharacterStatus status) {
        // A missing key reads as 0, meaning not seen.
        return PlayerPrefs.GetInt(s_StaticID + status.id, 0) != 0;
    }
    public static void PlayerHasSeenStatus(GSCharacterStatus status) {
        PlayerPrefs.SetInt(s_StaticID + status.id, 1);
    }

    protected override void OnClearStaticCache() {
        base.OnClearStaticCache();
        // Emptying the grouping makes the next lookup regroup from the reloaded data.
        s_ByCharacterID.Clear();
    }
	
	
}
