/*
 * Serves three static lookup tables for item data. ItemDB keeps a cached list of daily reward
 * rows. It also derives item tallies, loot token and currency amounts, and sprite names from
 * GSItem rows and the first GSItemAttributes row of each item. LocTextDB turns a deserialized text
 * table into a textID to langCode to string map, and NewUserKeyDB turns key rows into a keyID to
 * quantity map. Each class keeps its loaded data in a static field that its Reset sets to null,
 * and the lookup that reads that field calls the loader when it is null, so the next lookup after
 * Reset reloads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class ItemDB
    {
        public ItemDB()
        {
        }

        /// <summary>
        /// One row of the daily reward table; GetDailyRewards treats every row sharing a
        /// dailyRewardID as one group.
        /// </summary>
        [System.Serializable]
        public class DailyItemReward
        {
            public int dailyRewardID;
            public int day;
            public int itemID;
            public int isBonus;
            public string itemMpNameID = Core.Str.EMPTY;
        }

        public static void Reset()
        {
            s_DailyItemRewards = null;
        }

        public static void initFromEditor()
        {
        }

        /// <summary>
        /// Replaces the cached list with the rows deserialized from the "ItemDB_DailyItemRewards"
        /// text asset; GetDailyRewards calls it lazily, and a direct call reloads even when a list
        /// is already cached.
        /// </summary>
        public static void init()
        {
            TextAsset textAsset = DBFileHelper.TestLoadFromAB("ItemDB_DailyItemRewards");
            var objectSerializer = new ObjectSerializer<List<DailyItemReward>>();
            s_DailyItemRewards = objectSerializer.GetSerializedObjectFromTextAsset(textAsset);
        }

        private static void initFromJSON()
        {
        }

        /// <summary>
        /// GSItem rows are looked up by string, so the int id is passed as its decimal text, e.g.
        /// 42 becomes "42"; unlike GetItem this method adds no log of its own on a miss.
        /// </summary>
        public static bool ItemExists(int id)
        {
            GSItem itemData = GSItem.ByID(id.ToString());
            return (itemData != null);
        }

        /// <summary>
        /// Returns null for an unknown id after logging it, so each caller in this class checks the
        /// result for null before use.
        /// </summary>
        public static GSItem GetItem(int id)
        {
            GSItem itemData = GSItem.ByID(id.ToString());
            if (itemData == null)
            {
                Debug.LogError("couldnt find item with id " + id.ToString());
            }
            return (itemData);
        }

        public static List<GSItemAttributes> GetItemAttributes(int itemID)
        {
            return GSItemAttributes.ByItemId(itemID);
        }

        /// <summary>
        /// Scans the whole cached list and returns a new list with the matching rows in table
        /// order, empty when none match. For rows with dailyRewardID 3, 5, 3 and an argument of 3,
        /// the first and third rows come back.
        /// </summary>
        public static List<DailyItemReward> GetDailyRewards(int dailyRewardID)
        {
            if (s_DailyItemRewards == null)
            {
                init();
            }

            List<DailyItemReward> rewards = new List<DailyItemReward>();

            foreach (var reward in s_DailyItemRewards)
            {
                if (reward.dailyRewardID == dailyRewardID)
                {
                    rewards.Add(reward);
                }
            }

            return rewards;
        }

        /// <summary>
        /// Tallies per item ID: a Consumable adds its CurrencyAmount, any other category adds 1.
        /// Two Consumable items with ID 10 whose first attribute row has val2 50, plus one other
        /// item with ID 7, give {10: 100, 7: 1}.
        /// </summary>
        public static Dictionary<int, int> ItemCounts(List<GSItem> items)
        {
            Dictionary<int, int> itemCounts = new Dictionary<int, int>();

            foreach (var item in items)
            {
                // Seeding the key with 0 is needed because the += and ++ below read the entry
                // first, and reading a missing key from a Dictionary throws KeyNotFoundException.
                if (!itemCounts.ContainsKey(item.ID))
                {
                    itemCounts[item.ID] = 0;
                }

                if (item.category == (int)GSItem.Category.Consumable)
                {
                    itemCounts[item.ID] += CurrencyAmount(item.ID);
                }
                else
                {
                    itemCounts[item.ID]++;
                }
            }

            return itemCounts;
        }

        /// <summary>
        /// Returns val1 of the item's first attribute row, but only for a LootTokenBundle; other
        /// categories, unknown ids and items without attributes give 0.
        /// </summary>
        public static int LootTokenAmount(int itemID)
        {
            GSItem item = GetItem(itemID);
            if (item != null && item.category == (int)GSItem.Category.LootTokenBundle)
            {
                List<GSItemAttributes> attributes = GetItemAttributes(itemID);
                if (attributes.Count > 0)
                {
                    return attributes[0].val1;
                }
            }

            return 0;
        }

        /// <summary>
        /// For a Consumable the first attribute row carries the amount in val2, while val1 of the
        /// same row is the currency type that CurrencySpritePath and CurrencyType read; anything
        /// else gives 0.
        /// </summary>
        public static int CurrencyAmount(int itemID)
        {
            GSItem item = GetItem(itemID);
            if (item != null && item.category == (int)GSItem.Category.Consumable)
            {
                List<GSItemAttributes> attributes = GetItemAttributes(itemID);
                if (attributes.Count > 0)
                {
                    return attributes[0].val2;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns null for an unknown id and otherwise the item's img. A Consumable instead takes
        /// its currency icon from CurrencySpritePath, and Energy always gets the fixed name
        /// "Ico_Energy". shopVersion only matters for Consumable items.
        /// </summary>
        public static string LoadSpriteImageName(int itemID, bool shopVersion = false)
        {
            GSItem itemData = GetItem(itemID);
            if (itemData == null)
            {
                return (null);
            }

            string imagePath = string.Empty;

            switch (itemData.category)
            {
            case (int)GSItem.Category.Booster:
                {
                    imagePath = itemData.img;
                    break;
                }

            case (int)GSItem.Category.Currency:
            case (int)GSItem.Category.FreebieToken:
            case (int)GSItem.Category.LootSlot:
                {
                    imagePath = itemData.img;
                    break;
                }

            case (int)GSItem.Category.Consumable:
                imagePath = CurrencySpritePath(itemData.ID, shopVersion);
                break;

            case (int)GSItem.Category.LootToken:
                {
                    imagePath = itemData.img;
                    break;
                }

            case (int)GSItem.Category.Energy:
                imagePath = "Ico_Energy";
                break;

            default:
                imagePath = itemData.img;
                break;
            }

            return imagePath;
        }

        /// <summary>
        /// Picks the icon name from the currency type in val1 of the item's first attribute row.
        /// With no attributes, or a type that is neither Coins nor Gems, it returns an empty
        /// string; only the unknown type is logged.
        /// </summary>
        public static string CurrencySpritePath(int itemID, bool shopVersion = false)
        {
            string imagePath = string.Empty;
            List<GSItemAttributes> attributes = GetItemAttributes(itemID);
            if (attributes.Count > 0)
            {
                int currencyType = attributes[0].val1;
                switch (currencyType)
                {
                    case (int)LocalUser.CurrencyEnum.Coins:
                        imagePath = shopVersion ? "UI_Eco_Coin02" : "UI_Eco_Coin";
                        break;

                    case (int)LocalUser.CurrencyEnum.Gems:
                        imagePath = shopVersion ? "UI_Eco_Crowns02" : "UI_Eco_Crowns";
                        break;

                    default:
                        Debug.LogError("[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + currencyType);
                        break;
                }
            }

            return imagePath;
        }

        /// <summary>
        /// Same mapping as the int overload but taken from the enum directly; both hold the same
        /// names, so a new currency or icon has to be added in both places.
        /// </summary>
        public static string CurrencySpritePath(LocalUser.CurrencyEnum type, bool shopVersion = false)
        {
            string imagePath = string.Empty;
            switch (type)
            {
                case LocalUser.CurrencyEnum.Coins:
                    imagePath = shopVersion ? "UI_Eco_Coin02" : "UI_Eco_Coin";
                    break;

                case LocalUser.CurrencyEnum.Gems:
                    imagePath = shopVersion ? "UI_Eco_Crowns02" : "UI_Eco_Crowns";
                    break;

                default:
                    Debug.LogError("[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + type);
                    break;
            }

            return imagePath;
        }

        /// <summary>
        /// Returns val1 of the first attribute row, the same value CurrencySpritePath switches on,
        /// or -1 with an error log when the item has no attributes.
        /// </summary>
        public static int CurrencyType(int itemID, bool shopVersion = false)
        {
            List<GSItemAttributes> attributes = GetItemAttributes(itemID);
            if (attributes.Count > 0)
            {
                return attributes[0].val1;
            }

            Debug.LogError("ItemDB.CurrencyType: No attributes for item with id " + itemID + ".");
            return -1;
        }

        private class itemObj
        {
            public DailyItemReward[] dailyItemRewards;
        }

        private static List<DailyItemReward> s_DailyItemRewards = null;
    }

    public class LocTextDB
    {
        /// <summary>
        /// Raw deserialized table; init reads only its "textValues" list, each entry a dictionary
        /// with "textID", "langCode" and "textString" keys.
        /// </summary>
        public static Dictionary<string, List<Dictionary<string, string>>> s_LocTextData = null;
        /// <summary>
        /// Lookup built from s_LocTextData, from textID to langCode to the text; null until init
        /// runs.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> s_TextValues = null;

        public LocTextDB()
        {
        }

        public static void Reset()
        {
            s_LocTextData = null;
            s_TextValues = null;
        }

        public static void initFromEditor()
        {
        }

        public static void init()
        {
            Dictionary<string, List<Dictionary<string, string>>> import = new Dictionary<string, List<Dictionary<string, string>>>();
            TextAsset textAsset = DBFileHelper.TestLoadFromAB("LocTextDB");
            var objectSerializer = new ObjectSerializer<Dictionary<string, List<Dictionary<string, string>>>>();
            s_LocTextData = objectSerializer.GetSerializedObjectFromTextAsset(textAsset);

            s_TextValues = new Dictionary<string, Dictionary<string, string>>();

            // Groups entries by textID: an entry {textID "title", langCode "en", textString
            // "Play"} ends up as s_TextValues["title"]["en"] = "Play". A missing key in an entry
            // throws KeyNotFoundException, and a second entry with the same textID and langCode
            // makes Add throw ArgumentException.
            foreach (var textValue in s_LocTextData["textValues"])
            {
                if (!s_TextValues.ContainsKey(textValue["textID"]))
                {
                    s_TextValues.Add(textValue["textID"], new Dictionary<string, string>());
                }

                s_TextValues[textValue["textID"]].Add(textValue["langCode"], textValue["textString"]);
            }
        }

        private static void initFromJSON()
        {
        }

        /// <summary>
        /// Loads the table on first use. A missing text ID or a missing language for it is logged
        /// and returns "text error!" instead of throwing.
        /// </summary>
        public static string getLocText(string textID, string langCode)
        {
            if (s_TextValues == null)
            {
                init();
            }

            if (s_TextValues == null)
            {
                Debug.LogError("localized text not initialized");
                return "text error!";
            }

            if (!s_TextValues.ContainsKey(textID))
            {
                Debug.LogError("could not find localized textID " + textID);
                return "text error!";
            }

            if (!s_TextValues[textID].ContainsKey(langCode))
            {
                Debug.LogError("could not find localized language [" + langCode + "] for text ID " + textID);
                return "text error!";
            }

            return s_TextValues[textID][langCode];
        }
    }

    public class NewUserKeyDB : MonoBehaviour
    {
        #region variables
        [System.Serializable]
        private class keyImportObj
        {
            public int keyID;
            public int quantity;
        }

        private static keyImportObj[] s_keyData = null;
        #endregion


        public NewUserKeyDB()
        {
        }

        public static void Reset()
        {
            s_keyData = null;
        }

        public static void InitFromEditor()
        {
        }

        public static void Init()
        {
            TextAsset textAsset = DBFileHelper.TestLoadFromAB("NewUserKeyDB");
            var objectSerializer = new ObjectSerializer<keyImportObj[]>();
            s_keyData = objectSerializer.GetSerializedObjectFromTextAsset(textAsset);
        }

        private static void InitFromJSON()
        {
        }

        /// <summary>
        /// Builds a fresh dictionary on each call, so callers can change it without touching the
        /// cached rows; it stays empty when loading left s_keyData null. Rows [{keyID 1, quantity
        /// 3}, {keyID 4, quantity 1}] give {1: 3, 4: 1}, and a repeated keyID makes Add throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<int, int> GetDefaultKeys()
        {
            if (s_keyData == null)
            {
                Init();
            }
			
            Dictionary<int, int> defaultKeys = new Dictionary<int, int>();
			
            if (s_keyData != null)
            {
                for (int i = 0; i < s_keyData.Length; i++)
                {
                    defaultKeys.Add(s_keyData[i].keyID, s_keyData[i].quantity);
                }
            }

            return (defaultKeys);
        }
    }
}
