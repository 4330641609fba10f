/*
 * Loads side quest definitions from the SideQuestDB asset the first time one is looked up, keeps
 * them until Reset, and finds a quest by a linear search on ID.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class SideQuestDB
    {
        [System.Serializable]
        public class SideQuestRequirements
        {
            public string type;
            public int valueAsInt;
            public string valueAsString;
        }

        [System.Serializable]
        public class SideQuest
        {
            public int ID;
            public int type;
            public string name;
            public string description;
            public string area;
            public float duration;
            public int heroCount;
            public float power;
            public int rewardItemID;
            public float giveExp;
            public List<SideQuestRequirements> reqs;

            public string localizedName
            {
                get { return LocUtil.Localize(name); }
            }

            public string localizedDescription
            {
                get { return LocUtil.Localize(description); }
            }
        }

        private static List<SideQuest> s_SideQuests = null;

        public static void Reset()
        {
            s_SideQuests = null;
        }

        public static void init()
        {
            // Replaces any list already loaded, so calling Reset and then a lookup reads the asset
            // again.
            TextAsset jsonData = DBFileHelper.TestLoadFromAB("SideQuestDB");
            ObjectSerializer<List<SideQuest>> serializer = new ObjectSerializer<List<SideQuest>>();
            s_SideQuests = serializer.GetSerializedObjectFromTextAsset(jsonData);
        }

        public static SideQuest GetSideQuestById(int id)
        {
            if (s_SideQuests == null)
                init();
            // Null for an unknown id; if two rows share an ID, the first in asset order is
            // returned.
            return s_SideQuests.Find(quest => quest.ID == id);
        }
    }
}
