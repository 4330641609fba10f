/*
 * Loads the account level table on first use and turns a user's total experience into a level, the
 * progress toward the next level and the experience still needed for a given level. Each getter
 * that reads the table calls init when it is null, and Reset clears it so the next call reloads
 * it. The progress methods read the current user's exp, find the level with GetAccountLevel, then
 * fetch that row and the next one with GetAccountLevelData.
 */
using System.Collections.Generic;
using UnityEngine;
namespace DB
{
    [System.Serializable]
    public class AccountLevelObj
    {
        public int level;
        public int exp;
        public int maxStamPVE;
        public int maxStamQuickLoot;
        public int craftingID;
        public int keyID;
        public int maxStoreHeroCommon;
        public int maxStoreHeroRare;
        public int maxStoreHeroVRare;
        public int maxStoreHeroMythic;
        public int maxStoreHeroLegendary;
    }

    public class AccountLevelDB
    {
        public static string S_PlayerPctToLevelBeforeBattle = "Player_PCT_To_Level_Before_Battle";
        public static string S_PlayerTextToLevelBeforeBattle = "Player_Text_To_Level_Before_Battle";
        public static string S_PlayerLevelTextBeforeBattle = "Player_Level_Text_Before_Battle";
        /// <summary>
        /// Keyed by int. GetAccountLevelData looks rows up by this key, while GetAccountLevel and
        /// ExpToLevel match on each row's level field.
        /// </summary>
        private static Dictionary<int, DB.AccountLevelObj> s_AccountLevelData;
        #region Load Data
        /// <summary>
        /// Drops the loaded table so the next getter call reloads it from the asset.
        /// </summary>
        public static void Reset()
        {
            s_AccountLevelData = null;
        }

        public static void initFromEditor()
        {
        }

        public static void init()
        {
            TextAsset jsonData = DBFileHelper.TestLoadFromAB("AccountLevelDB");
            ObjectSerializer<Dictionary<int, DB.AccountLevelObj>> serializer = new ObjectSerializer<Dictionary<int, DB.AccountLevelObj>>();
            s_AccountLevelData = serializer.GetSerializedObjectFromTextAsset(jsonData);
        }
        #endregion
        #region Getter
        private static void initFromJSON()
        {
        }

        public static DB.AccountLevelObj GetAccountLevelData(int lvl)
        {
            if (s_AccountLevelData == null)
                init();
            // A missing key gives null, for example one past the top level.
            if (s_AccountLevelData.ContainsKey(lvl))
                return s_AccountLevelData[lvl];
            return null;
        }
        /// <summary>
        /// Get the exp Pct to next level.
        /// </summary>
        public static float GetExpPctToNextLevel()
        {
            int currentLevel = GetAccountLevel(BlitzHelper.currentUser.exp);
            DB.AccountLevelObj accountObj = DB.AccountLevelDB.GetAccountLevelData(currentLevel);
            DB.AccountLevelObj accountNextObj = DB.AccountLevelDB.GetAccountLevelData(currentLevel + 1);
            // Both rows must exist, so at the top level there is no next row and the result is 0.
            if (accountObj != null && accountNextObj != null)
            {
                // Example: level 3 needs 100 exp, level 4 needs 250 and the user has 175, so
                // (175-100)/(250-100) gives 0.5.
                float percentage = Mathf.Clamp((float)(BlitzHelper.currentUser.exp - accountObj.exp) / (accountNextObj.exp - accountObj.exp), 0f, 1f);
                return percentage;
            }
            return 0f;
        }

        public static string GetExpTextToNextLevel()
        {
            int currentLevel = GetAccountLevel(BlitzHelper.currentUser.exp);
            DB.AccountLevelObj accountObj = DB.AccountLevelDB.GetAccountLevelData(currentLevel);
            DB.AccountLevelObj accountNextObj = DB.AccountLevelDB.GetAccountLevelData(currentLevel + 1);
            if (accountObj != null && accountNextObj != null)
            {
                string percentageText = (BlitzHelper.currentUser.exp - accountObj.exp) + "/" + (accountNextObj.exp - accountObj.exp);
                return percentageText;
            }
            // Unlike the percentage method, a missing row gives null here. With the same example
            // the text is 75/150.
            return null;
        }

        public static int GetAccountLevel(long userExp)
        {
            if (s_AccountLevelData == null)
                init();
            // Scans every row and keeps the highest level whose exp threshold the user has
            // reached, so row order does not matter. If no row qualifies above level 1, the result
            // stays 1.
            int level = 1;
            foreach (int key in s_AccountLevelData.Keys)
            {
                if (s_AccountLevelData[key].exp <= (int)userExp && s_AccountLevelData[key].level > level)
                {
                    level = s_AccountLevelData[key].level;
                }
            }
            return level;
        }

        public static long ExpToLevel(int level)
        {
            if (s_AccountLevelData == null)
                init();
            // Returns how much more exp the first row with that level needs than the user has,
            // which is negative once it is passed. With no current user the full threshold is
            // returned, and -1 comes back when no row matches.
            long currentExp = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.exp : 0;
            foreach (DB.AccountLevelObj levelObj in s_AccountLevelData.Values)
            {
                if (levelObj.level == level)
                    return (levelObj.exp - currentExp);
            }
            return -1;
        }
        #endregion
    }
}
