/*
 * Keeps the player's daily dungeon progress as the server reports it, answers which dungeon is
 * current, next or has a floor reward waiting, and tracks the battle being fought. UpdateProgress
 * asks the server for progress, and OnProgressUpdated fills in anything missing so the lookup
 * methods can index progress by every static dungeon ID without checking. StartBattle records the
 * dungeon, floor and battle; EndBattle copies them into the Previous fields, advances local
 * progress on a win, reports the result and clears the in-progress values. The lookups read
 * m_DungeonInfo directly, so a progress response must have been handled before any of them is
 * called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ServerObjects;
using Core;

public class DailyDungeonManager : Singleton<DailyDungeonManager>
{
    /// <summary>
    /// Null until the first server response is handled; only OnProgressUpdated assigns it.
    /// </summary>
    DailyDungeonInfo m_DungeonInfo;

    /// <summary>
    /// Set by StartBattle and reset to empty and 0 by EndBattle once the result has been sent.
    /// </summary>
    string m_InProgressDungeonID = Str.EMPTY;
    int m_InProgressBattleIndex;
    int m_InProgressFloorIndex;

    /// <summary>
    /// Written by EndBattle just before the in-progress fields are cleared, so other code can still
    /// read which battle just ended.
    /// </summary>
    DailyDungeonInfo m_PreviousDungeonInfo;
    string m_PreviousInProgressDungeonID = Str.EMPTY;
    int m_PreviousInProgressBattleIndex;
    int m_PreviousInProgressFloorIndex;

    public DailyDungeonInfo PreviousDailyDungeonInfo { get { return m_PreviousDungeonInfo; } }
    public string PreviousInProgressDungeonID { get { return m_PreviousInProgressDungeonID; } }
    public int PreviousInProgressBattleIndex { get { return m_PreviousInProgressBattleIndex; } }
    public int PreviousInProgressFloorIndex { get { return m_PreviousInProgressFloorIndex; } }
    public int InProgressFloorIndex { get { return m_InProgressFloorIndex; } }
    public string InProgressDungeonID { get { return m_InProgressDungeonID; } }


    public void UpdateProgress()
    {
        // The request is asynchronous; the stored progress only changes when OnProgressUpdated
        // runs with the response.
        ServerManager.Instance.SendMSG_DailyDungeonGetProgress(
            new Action<ServerObj_Response>(OnProgressUpdated));
    }


    void OnProgressUpdated(ServerObj_Response response)
    {
        // A missing info or progress map is replaced with an empty one and logged, so the loop
        // below and later lookups never dereference null.
        m_DungeonInfo = response.dailyDungeonInfo;

        if (m_DungeonInfo == null)
        {
            Debug.LogError("DailyDungeonManager.OnGetProgress() No dungeon info");
            m_DungeonInfo = new DailyDungeonInfo();
        }

        if (m_DungeonInfo.progress == null)
        {
            Debug.LogError("DailyDungeonManager.OnGetProgress() No dungeon progress");
            m_DungeonInfo.progress = new Dictionary<string, DailyDungeonProgress>();
        }

        // Adds a default entry for any static dungeon the server left out, then sets its dayID
        // from the ID and start time; for ID "fire" with startTime 5000 that gives "fire-5000".
        foreach (GSDailyDungeon dungeonData in GSStaticData<GSDailyDungeon>.data.Values)
        {
            if (!m_DungeonInfo.progress.ContainsKey(dungeonData.id))
            {
                Debug.LogError("DailyDungeonManager.OnGetProgress() No progress for dungeon " + dungeonData.id);
                m_DungeonInfo.progress.Add(dungeonData.id, new DailyDungeonProgress());
            }

            // determine the ID that is unique to each dungeon "date"; useful to store
            // things like daily dungeon results and such.  Basically a dungeon from one date
            // is different than the dungeon from a previous date (or subsequent one)
            m_DungeonInfo.progress[dungeonData.id].dayID = dungeonData.id + "-" + m_DungeonInfo.progress[dungeonData.id].startTime.ToString();
        }

        // cheat: update village if we have the menu open
        if (VillageManager.Instance != null &&
            VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_DailyDungeon))
        {
            // Rebuilds the daily dungeon menu if it is open, so it shows the new progress at once.
            VillageManager.Instance.GetMenu<menu_DailyDungeon>().Setup();
        }
    }


    public DailyDungeonProgress GetProgress(string id)
    {
        // An ID with no entry throws rather than returning null.
        return m_DungeonInfo.progress[id];
    }

    public DailyDungeonProgress GetNextProgress()
    {
        GSDailyDungeon dungeonData = GetNextDungeon();

        if (dungeonData == null)
            return null;

        return GetProgress(dungeonData.id);
    }

    public GSDailyDungeon GetCurrentDungeon(bool safe = true)
    {
        long now = DBTimeHelper.GetCurrentDBTimestamp();

        foreach (string id in GSStaticData<GSDailyDungeon>.data.Keys)
        {
            DailyDungeonProgress prog = m_DungeonInfo.progress[id];

            long endTime = safe ? prog.SafeEndTime : prog.endTime;

            // The start is exclusive and the end inclusive. With start 1000, end 5000 and now
            // 4900, the safe end is 4880, so the dungeon is current only when safe is false.
            if (now > prog.startTime && now <= endTime)
                return GSStaticData<GSDailyDungeon>.ByID(id);
        }

        return null; // All of the dungeons are out of date
    }

    public GSDailyDungeon GetNextDungeon()
    {
        long now = DBTimeHelper.GetCurrentDBTimestamp();

        GSDailyDungeon soonestDungeon = null;
        // Starting at long.MaxValue lets the first dungeon that has not started be taken; on equal
        // start times the one met first in key order is kept.
        long currentSoonest = long.MaxValue;

        foreach (string id in GSStaticData<GSDailyDungeon>.data.Keys)
        {
            DailyDungeonProgress prog = m_DungeonInfo.progress[id];

            if (now <= prog.startTime &&
                prog.startTime < currentSoonest)
            {
                currentSoonest = prog.startTime;
                soonestDungeon = GSStaticData<GSDailyDungeon>.ByID(id);
            }
        }

        // Null when every dungeon has already started.
        return soonestDungeon;
    }

    public GSDailyDungeon GetDungeonWithCollectableRewards()
    {
        foreach (string id in GSStaticData<GSDailyDungeon>.data.Keys)
        {
            DailyDungeonProgress prog = m_DungeonInfo.progress[id];

            // Returns the first dungeon, in key order, whose flag is set.
            if (prog != null && prog.floorRewardAvailable)
                return GSStaticData<GSDailyDungeon>.ByID(id);
        }

        return null;
    }

    public void CollectedDungeonRewards(string dungeonID)
    {
        if (m_DungeonInfo.progress.ContainsKey(dungeonID) &&
            m_DungeonInfo.progress[dungeonID] != null &&
            m_DungeonInfo.progress[dungeonID].floorRewardAvailable)
        {
            // Only the local flag changes; nothing is sent to the server here.
            m_DungeonInfo.progress[dungeonID].floorRewardAvailable = false;
        }
    }

    public void StartBattle(string dungeonID, int floorIndex, int battleIndex)
    {
        m_InProgressDungeonID = dungeonID;
        m_InProgressFloorIndex = floorIndex;
        m_InProgressBattleIndex = battleIndex;

        // No callback is passed, so nothing here waits for the server's answer.
        ServerManager.Instance.SendMSG_DailyDungeonBattleStart(m_InProgressDungeonID, m_InProgressFloorIndex, m_InProgressBattleIndex, null);
    }

    public void EndBattle(bool win, Action<ServerObj_Response> processedCallback = null)
    {
        // This assigns the same object, not a copy, so the previous info also shows the progress
        // advanced below.
        m_PreviousDungeonInfo = m_DungeonInfo;
        m_PreviousInProgressDungeonID = m_InProgressDungeonID;
        m_PreviousInProgressFloorIndex = m_InProgressFloorIndex;
        m_PreviousInProgressBattleIndex = m_InProgressBattleIndex;

        if (win)
        {
            DailyDungeonProgress progress = m_DungeonInfo.progress[m_InProgressDungeonID];
            GSDailyDungeon dungeonData = GSStaticData<GSDailyDungeon>.ByID(m_InProgressDungeonID);

            // Progress moves only when the battle was on the player's current floor; winning a
            // battle on an earlier floor changes nothing. On a floor with 3 battles, battleIndex 1
            // becomes 2, and winning at 2 moves to the next floor at battle 0 and flags its
            // reward.
            if (m_InProgressFloorIndex == progress.floorIndex)
            {
                GSDailyDungeonFloor floorData = dungeonData.GetFloors()[progress.floorIndex];

                if (progress.battleIndex < floorData.GetBattleCount() - 1)
                {
                    progress.battleIndex++;
                }
                else
                {
                    progress.floorRewardAvailable = true;

                    progress.floorIndex++;
                    progress.battleIndex = 0;

                    // After the last floor, floorIndex equals the floor count, so no new floor is
                    // recorded.
                    if (progress.floorIndex < dungeonData.GetFloorCount())
                    {
                        PlayerPrefs.SetString("DailyDungeonNewFloor", dungeonData.GetFloors()[progress.floorIndex].id);
                    }
                }
            }
        }

        // Sends the indices saved by StartBattle, not the advanced progress.
        ServerManager.Instance.SendMSG_DailyDungeonBattleOver(m_InProgressDungeonID, m_InProgressFloorIndex, m_InProgressBattleIndex, win, processedCallback);

        m_InProgressDungeonID = Str.EMPTY;
        m_InProgressFloorIndex = 0;
        m_InProgressBattleIndex = 0;
    }

    public bool IsFloorNew(string floorID)
    {
        string newFloor = PlayerPrefs.GetString("DailyDungeonNewFloor", Str.EMPTY);

        // True only once per stored floor: the stored value is cleared when it matches, so later
        // calls return false.
        if (Str.Equals(newFloor, floorID))
        {
            PlayerPrefs.SetString("DailyDungeonNewFloor", Str.EMPTY);
            return true;
        }

        return false;
    }
}
