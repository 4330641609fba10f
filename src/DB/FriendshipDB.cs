using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    [System.Serializable]
    public class FriendshipLevelObj
    {
        public int level;
        public int exp;
    }

    // Friendship levels of two heroes that fight together: the experience each level needs.
    public class FriendshipDB
    {
        private static List<FriendshipLevelObj> s_Levels = null;

        public static void Reset()
        {
            s_Levels = null;
        }

        public static void init()
        {
            TextAsset jsonData = DBFileHelper.TestLoadFromAB("FriendshipDB");
            ObjectSerializer<List<FriendshipLevelObj>> serializer = new ObjectSerializer<List<FriendshipLevelObj>>();
            s_Levels = serializer.GetSerializedObjectFromTextAsset(jsonData);
        }

        // The highest level that the experience reaches; 0 below the first.
        public static int GetLevel(int exp)
        {
            if (s_Levels == null)
                init();
            int level = 0;
            foreach (FriendshipLevelObj obj in s_Levels)
            {
                if (exp >= obj.exp && obj.level > level)
                {
                    level = obj.level;
                }
            }

            return level;
        }

        // The experience that the level needs; 0 for level 0 or a level past the last.
        public static int GetExpForLevel(int level)
        {
            if (s_Levels == null)
                init();
            foreach (FriendshipLevelObj obj in s_Levels)
            {
                if (obj.level == level)
                {
                    return obj.exp;
                }
            }

            return 0;
        }
    }
}
