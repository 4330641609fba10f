/*
 * Loads the daily quest rows from the QuestDB asset on the first lookup and keeps them until
 * Reset. GetDataForActiveQuest resolves an active quest to its row. Quests tied to an achievement
 * go to GSAchievement instead and never load the asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class QuestDB
    {
        public enum BattleType
        {
            PVE = 0,
            PVP,
            Raid,
            Draft,
            Tournament,
        }

        public enum GoalType
        {
            WinBattle = 0,
            KillMonsters,
            TypeHunt,
            DealDamage,
            FriendshipCombo,
            Summon,
            RankupHero,
            LevelSkill,
            LevelPet,
            UseExp,
            BrawlComplete,
            BrawlChampion,
            // Collecting an amount of a resource: the key goal shown above the list.
            Collect,
        }

        [System.Serializable]
        public class QuestDaily
        {
            public int ID;
            public int type;
            public int goalType;
            public int num;
            public string reqProperty;
            public int reqClass;
            public int reqBattleDifficulty;
            public int var3;
            public int minLvl;
            public int maxLvl;
            public int weight;
            public int displayKey;
            public string icon;
            public string name;
            public string description;
            public string smallName;
            public int displayPriority;
            public int refreshAfterCollect;
            public List<int> rewardItemIDs;

            // 1 for a quest built from an achievement, which has no quest row (its ID is -1).
            public int isAchievement
            {
                get { return ID == -1 ? 1 : 0; }
            }

            public string localizedName
            {
                get { return LocUtil.Localize(name); }
            }

            public string localizedDescription
            {
                get { return LocUtil.Localize(description); }
            }

            public string localizedSmallName
            {
                get { return LocUtil.Localize(smallName); }
            }
        }

        private static List<QuestDaily> s_Quests = null;

        public static void Reset()
        {
            s_Quests = null;
        }

        public static void init()
        {
            TextAsset jsonData = DBFileHelper.TestLoadFromAB("QuestDB");
            ObjectSerializer<List<QuestDaily>> serializer = new ObjectSerializer<List<QuestDaily>>();
            s_Quests = serializer.GetSerializedObjectFromTextAsset(jsonData);
        }

        // The quest row of an active quest; an achievement's quest is built from the achievement.
        public static QuestDaily GetDataForActiveQuest(ActiveQuest activeQuest)
        {
            // Checked first: a quest with an achievementID is answered from the achievement,
            // whatever its questID, and without loading the quest rows.
            if (!string.IsNullOrEmpty(activeQuest.achievementID))
            {
                return GSAchievement.QuestDataFromAchievementID(activeQuest.achievementID);
            }

            // The rows are loaded here rather than at the top, so achievement quests never need
            // the asset.
            if (s_Quests == null)
                init();
            // Null when no row has that questID; if IDs repeat, the first row in asset order is
            // returned.
            return s_Quests.Find(quest => quest.ID == activeQuest.questID);
        }
    }
}
