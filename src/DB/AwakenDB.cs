/*
 * Holds per-class awakening rows loaded on first use and answers what an awakening level brings a
 * class: its crafting ID, whether a new skill comes with it and that skill's text. Each getter
 * calls init when the list is null and returns the first row matching both class and level, or 0,
 * false or an empty string when none does. GetAwakendLevel does not use the table and reads a
 * unit's key map instead.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    [System.Serializable]
    public class AwakenObj
    {
        public int classID;
        public int awakeLvl;
        public int hp;
        public int att;
        public int def;
        public int spd;
        public int crit;
        public int craftingID;
        public bool isNewSkill;
        public string skillDesc;
        public float critDmg;
        public float special;
        public float penetration;
    }

    public class AwakenDB
    {
        /// <summary>
        /// Highest level GetAwakendLevel checks. s_AwakenKeys needs an entry for each level from 1
        /// up to it.
        /// </summary>
        private const int awakenLvlMax = 9;
        private static List<DB.AwakenObj> s_AwakenData = null;
        /// <summary>
        /// Maps an awakening level to the key ID a unit holds once it reaches that level.
        /// </summary>
        public static Dictionary<int, int> s_AwakenKeys = new Dictionary<int, int>() { {1,101}, { 2, 102 }, { 3, 103 }, { 4, 104 }, { 5, 105 }, { 6, 106 }, { 7, 107 }, { 8, 108 }, { 9, 109 } };
        public static Color s_AwakenColor1 = Color.blue;
        public static Color s_AwakenColor2 = Color.cyan;
        public static Color s_AwakenColor3 = Color.red;

        #region Load Data
        /// <summary>
        /// Drops the loaded list so the next getter call reloads it from the asset.
        /// </summary>
        public static void Reset()
        {
            s_AwakenData = null;
        }

        public static void initFromEditor()
        {
        }

        public static int GetAwakendLevel(Dictionary<int, int> unitKeys)
        {
            if (unitKeys == null)
            {
                return 0;
            }
            // Counts down so the highest level held wins: a unit whose keys include 103 and 105
            // gets 5.
            for (int i = awakenLvlMax; i > 0; i--)
            {
                if (unitKeys.ContainsKey(s_AwakenKeys[i]))
                {
                    return i;
                }
            }
            return 0;
        }

        public static void init()
        {
            TextAsset jsonData = DBFileHelper.TestLoadFromAB("AwakenDB");
            ObjectSerializer<List<DB.AwakenObj>> serializer = new ObjectSerializer<List<DB.AwakenObj>>();
            s_AwakenData = serializer.GetSerializedObjectFromTextAsset(jsonData);
        }
        #endregion
        #region Getter
        private static void initFromJSON()
        {
        }

        public static int GetAwakeningCraftingID( int classID, int newAwakeLvl)
        {
            if (s_AwakenData == null)
                init();
            // Linear scan. If two rows share class and level, the first one in list order is used.
            foreach (DB.AwakenObj obj in s_AwakenData)
            {
                if (obj.awakeLvl == newAwakeLvl && obj.classID == classID)
                {
                    return obj.craftingID;
                }
            }

            return 0;
        }

        public static bool AwakenSkillIsNew( int classID, int newAwakeLvl )
        {
            if (s_AwakenData == null)
                init();
            foreach (DB.AwakenObj obj in s_AwakenData)
            {
                if (obj.awakeLvl == newAwakeLvl && obj.classID == classID)
                {
                    return obj.isNewSkill;
                }
            }

            return false;
        }

        public static string GetAwakenSkillDesc(int classID, int newAwakeLvl)
        {
            if (s_AwakenData == null)
                init();
            foreach (DB.AwakenObj obj in s_AwakenData)
            {
                if (obj.awakeLvl == newAwakeLvl && obj.classID == classID)
                {
                    return obj.skillDesc;
                }
            }

            return string.Empty;
        }
        #endregion
    }
}
