/*
 * Keeps the server's progress for each daily dungeon and answers which dungeon is open, which
 * opens next, and which has rewards to collect. UpdateProgress asks the server for progress.
 * OnProgressUpdated stores the reply, fills any missing parts with defaults, and stamps each entry
 * with a dayID. Every query indexes progress by each static dungeon id, so an update must have
 * finished first. StartBattle records the current battle; EndBattle saves it as the "previous"
 * battle, moves local progress forward on a win, reports to the server, and clears the current
 * battle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ServerObjects;

public partial class DailyDungeonManager : Singleton<DailyDungeonManager>
{
    public DailyDungeonManager()
    {
        // These start as Core.Str.EMPTY, the same value EndBattle resets them to.
        m_InProgressDungeonID = Core.Str.EMPTY;
        m_PreviousInProgressDungeonID = Core.Str.EMPTY;
    }

    public DailyDungeonInfo PreviousDailyDungeonInfo { get { return m_PreviousDungeonInfo; } }

    public string PreviousInProgressDungeonID { get { return m_PreviousInProgressDungeonID; } }
    public int PreviousInProgressBattleIndex { get { return m_PreviousInProgressBattleIndex; } }
    public int PreviousInProgressFloorIndex { get { return m_PreviousInProgressFloorIndex; } }

    public int InProgressFloorIndex { get { return m_InProgressFloorIndex; } }
    public string InProgressDungeonID { get { return m_InProgressDungeonID; } }

    public void UpdateProgress()
    {
        ServerManager.Instance.SendMSG_DailyDungeonGetProgress(OnProgressUpdated);
    }

    private void OnProgressUpdated(ServerObj_Response response)
    {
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

        // Each static dungeon gets an entry, even if the server left it out, so the queries below
        // can index by id without a missing key.
        foreach (var dungeon in GSStaticData<GSDailyDungeon>.data.Values)
        {
            if (!m_DungeonInfo.progress.ContainsKey(dungeon.id))
            {
                Debug.LogError(Core.Str.Build("DailyDungeonManager.OnGetProgress() No progress for dungeon ", dungeon.id));
                m_DungeonInfo.progress.Add(dungeon.id, new DailyDungeonProgress());
            }

            // For example, dungeon "fire" with startTime 500 gets dayID "fire-500".
            m_DungeonInfo.progress[dungeon.id].dayID = Core.Str.Build(dungeon.id, "-", m_DungeonInfo.progress[dungeon.id].startTime.ToString());
        }

        // The daily dungeon menu is rebuilt only if it is open.
        if (VillageManager.Instance != null && VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_DailyDungeon))
        {
            VillageManager.Instance.GetMenu<menu_DailyDungeon>().Setup();
        }
    }

    public DailyDungeonProgress GetProgress(string id)
    {
        // An id not in progress throws instead of returning null.
        return m_DungeonInfo.progress[id];
    }

    public DailyDungeonProgress GetNextProgress()
    {
        var dungeon = GetNextDungeon();
        if (dungeon == null) return null;

        return GetProgress(dungeon.id);
    }

    public GSDailyDungeon GetCurrentDungeon(bool safe = true)
    {
        // A dungeon is current when the time is after its start and at or before its end.
        // SafeEndTime is used unless safe is false. The first match in key order is returned.
        var time = DBTimeHelper.GetCurrentDBTimestamp();
        foreach (string id in GSStaticData<GSDailyDungeon>.data.Keys)
        {
            var progress = m_DungeonInfo.progress[id];
            var endTime = safe ? progress.SafeEndTime : progress.endTime;
            if (time > progress.startTime && time <= endTime)
            {
                return GSStaticData<GSDailyDungeon>.ByID(id);
            }
        }
        return null;        
    }
    public GSDailyDungeon GetNextDungeon()
    {
        var time = DBTimeHelper.GetCurrentDBTimestamp();
        GSDailyDungeon best = null;
        // This finds the earliest start at or after now. With now=100 and starts of 90, 120 and
        // 150, it picks 120. A start equal to now counts as next, not current.
        long startTime = long.MaxValue;
        foreach (string id in GSStaticData<GSDailyDungeon>.data.Keys)
        {
            var progress = m_DungeonInfo.progress[id];
            if (time <= progress.startTime && progress.startTime < startTime)
            {
                startTime = progress.startTime;
                best = GSStaticData<GSDailyDungeon>.ByID(id);
            }
        }

        return best;
    }

    public GSDailyDungeon GetDungeonWithCollectableRewards()
    {
        foreach (string id in GSStaticData<GSDailyDungeon>.data.Keys)
        {
            var progress = m_DungeonInfo.progress[id];
            // Returns the first dungeon in key order that has a floor reward waiting.
            if (progress != null && progress.floorRewardAvailable)
            {
                return GSStaticData<GSDailyDungeon>.ByID(id);
            }
        }
        return null;
    }

    public void CollectedDungeonRewards(string dungeonID)
    {
        // An unknown id or a null entry is ignored.
        if (m_DungeonInfo.progress.ContainsKey(dungeonID) && m_DungeonInfo.progress[dungeonID] != null)
        {
            if (m_DungeonInfo.progress[dungeonID].floorRewardAvailable)
            {
                m_DungeonInfo.progress[dungeonID].floorRewardAvailable = false;
            }
        }
    }

    public void StartBattle(string dungeonID, int floorIndex, int battleIndex)
    {
        m_InProgressDungeonID = dungeonID;
        m_InProgressFloorIndex = floorIndex;
        m_InProgressBattleIndex = battleIndex;


        ServerManager.Instance.SendMSG_DailyDungeonBattleStart(m_InProgressDungeonID, m_InProgressFloorIndex, m_InProgressBattleIndex);
    }

    public void EndBattle(bool win, Action<ServerObj_Response> processedCallback = null)
    {
        // The snapshot is taken before the win update and the reset, so the Previous* getters
        // report the battle that just ended.
        m_PreviousDungeonInfo = m_DungeonInfo;
        m_PreviousInProgressDungeonID = m_InProgressDungeonID;
        m_PreviousInProgressFloorIndex = m_InProgressFloorIndex;
        m_PreviousInProgressBattleIndex = m_InProgressBattleIndex;

        if (win)
        {
            DailyDungeonProgress progress = m_DungeonInfo.progress[m_InProgressDungeonID];
            GSDailyDungeon dungeon = GSStaticData<GSDailyDungeon>.ByID(m_InProgressDungeonID);
            // Progress moves only when the battle was on the player's current floor; winning on
            // any other floor changes nothing locally.
            if (m_InProgressFloorIndex == progress.floorIndex)
            {
                var floor = dungeon.GetFloors()[progress.floorIndex];
                // On a floor with 3 battles, battleIndex goes 0→1→2. A win at 2 marks the reward,
                // moves to the next floor, and sets battleIndex back to 0.
                if (progress.battleIndex < floor.GetBattleCount() - 1)
                {
                    progress.battleIndex++;
                }
                else
                {
                    progress.floorRewardAvailable = true;
                    progress.floorIndex++;
                    progress.battleIndex = 0;
                    // After the last floor, floorIndex equals the floor count, so no new-floor
                    // flag is set.
                    if (progress.floorIndex < dungeon.GetFloorCount())
                    {
                        PlayerPrefs.SetString("DailyDungeonNewFloor", dungeon.GetFloors()[progress.floorIndex].id);
                    }
                }
            }
        }
        
        // The server gets the in-progress values before they are cleared below.
        ServerManager.Instance.SendMSG_DailyDungeonBattleOver(m_InProgressDungeonID, m_InProgressFloorIndex, m_InProgressBattleIndex, win, processedCallback);
        m_InProgressDungeonID = Core.Str.EMPTY;
        m_InProgressFloorIndex = 0;
        m_InProgressBattleIndex = 0;
    }

    public bool IsFloorNew(string floorID)
    {
        // The flag is used up: it returns true once for the matching floor, then clears.
        var newFloor = PlayerPrefs.GetString("DailyDungeonNewFloor", Core.Str.EMPTY);
        if (Core.Str.Equals(newFloor, floorID))
        {
            PlayerPrefs.SetString("DailyDungeonNewFloor", Core.Str.EMPTY);
            return true;
        }

        return false;
    }
} //class
