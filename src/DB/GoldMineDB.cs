/*
 * Holds the gold mine table, a static map from an int key to rows of level, silverPerSecond and
 * maxSilver, loaded lazily from the "GoldMineDB" asset; Reset clears it so the next getter
 * reloads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class GoldMineDB
    {
        private static Dictionary<int, GoldMineItem> s_Items = null;

        public GoldMineDB()
        {
        }

        [System.Serializable]
        public class GoldMineItem
        {
            public int level;
            public int silverPerSecond;
            public int maxSilver;

            public GoldMineItem(int level, int silverPerSecond, int maxSilver)
            {
                this.level = level;
                this.silverPerSecond = silverPerSecond;
                this.maxSilver = maxSilver;
            }
        }

        public static void Reset()
        {
            s_Items = null;
        }

        public static void initFromEditor()
        {
        }

        public static void init()
        {
            TextAsset textAsset = DBFileHelper.TestLoadFromAB("GoldMineDB");

            ObjectSerializer<Dictionary<int, GoldMineItem>> os = new ObjectSerializer<Dictionary<int, GoldMineItem>>();
            s_Items = os.GetSerializedObjectFromTextAsset(textAsset);
        }

        private static void initFromJSON()
        {
        }

        /// <summary>
        /// Returns null for a key that is not in the table rather than throwing.
        /// </summary>
        public static GoldMineItem getGoldMineData(int ID)
        {
            if (s_Items == null)
            {
                init();
            }

            if (s_Items.ContainsKey(ID))
            {
                return (s_Items[ID]);
            }

            return (null);
        }

        /// <summary>
        /// Hands out the cached dictionary itself, so changes a caller makes show up in every later
        /// lookup.
        /// </summary>
        public static Dictionary<int, GoldMineItem> getAllGoldMineItems()
        {
            if (s_Items == null)
            {
                init();
            }

            return (s_Items);
        }
    }
}
