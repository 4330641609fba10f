/*
 * Maps a rank-up item id to its hero class and caches each answer. The cache is created on the
 * first lookup, and Reset empties it so the next lookup starts over.
 */
using System.Collections.Generic;

namespace DB
{
    public class ClassDB
    {
        public enum Affinity
        {
            None = 0,
            Dark,
            Elemental,
            Gaea,
            Mirror,
            Wyld,
        }

        private static Dictionary<int, int> s_RankupItemClasses = null;

        public static void Reset()
        {
            s_RankupItemClasses = null;
        }

        public static void init()
        {
            s_RankupItemClasses = new Dictionary<int, int>();
        }

        // A rank-up item names its hero class in val1 of its first attribute.
        public static int GetRankupItemClass(int itemID)
        {
            if (s_RankupItemClasses == null)
            {
                init();
            }

            int classID = 0;
            // Misses are stored too, including 0 for an item with no attributes, so ItemDB is
            // asked about each item id only once until Reset.
            if (!s_RankupItemClasses.TryGetValue(itemID, out classID))
            {
                List<GSItemAttributes> attributes = ItemDB.GetItemAttributes(itemID);
                classID = attributes.Count > 0 ? attributes[0].val1 : 0;
                s_RankupItemClasses[itemID] = classID;
            }

            return classID;
        }
    }
}
