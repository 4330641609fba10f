/*
 * Turns a crafting id, item id, store item or multipurpose name into a flat list of
 * QuantityChanceItem results, each with a chance and a quantity range. Requirement rows load from
 * the CraftingDB_Requirements asset on the first GetCraftingRequirement call and stay until Reset.
 * Recipe results come from GSCraftingItem. FlattenItemQC picks a path by category, and
 * FlattenPackQC reruns FlattenCraftQC on the pack's own id, so packs inside results open
 * recursively. FlattenItem and FlattenPack reduce the results to plain GSItem lists, and
 * GroupLikeItems and SortItemsByCategory reshape a result list without changing the caller's
 * entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    // Crafting recipes: what a crafting id gives (GSCraftingItem) and what it costs (cRequirement),
    // and the expansion of packs, recipes and multipurpose items into the items they give.
    public class CraftingDB
    {
        /// <summary>
        /// Inside CraftingDB this nested class hides the global ItemCategory, which is why the
        /// methods below reach the global one through global::.
        /// </summary>
        public static class ItemCategory
        {
            public const int Hero = (int)global::ItemCategory.Unit;
        }

        /// <summary>
        /// One possible result: an item, the chance of getting it (1 for a certain result), and its
        /// quantity range. currencyType is none unless the entry comes from a multipurpose row that
        /// names a currency.
        /// </summary>
        public class QuantityChanceItem
        {
            public GSItem item;
            public float chance;
            public int minQuantity;
            public int maxQuantity;
            public LocalUser.CurrencyEnum currencyType;

            public QuantityChanceItem(GSItem item, float chance, int minQuantity, int maxQuantity, LocalUser.CurrencyEnum currencyType)
            {
                this.item = item;
                this.chance = chance;
                this.minQuantity = minQuantity;
                this.maxQuantity = maxQuantity;
                this.currencyType = currencyType;
            }
        }

        [Serializable]
        public class cRequirement
        {
            public int craftingID;
            // A currency id (crowns, coins ...) or else an item id.
            public int reqKey;
            public int reqVal;
        }

        /// <summary>
        /// Costs split into three lists by kind. The craftingID constructor fills only the currency
        /// and item lists; key costs come only through AddKeyCost.
        /// </summary>
        public class CraftCosts
        {
            public class Cost
            {
                public int type;
                public int amount;

                public Cost(int type, int amount)
                {
                    this.type = type;
                    this.amount = amount;
                }
            }

            public List<Cost> m_KeyCosts = new List<Cost>();
            public List<Cost> m_CurrencyCosts = new List<Cost>();
            public List<Cost> m_ItemCosts = new List<Cost>();

            public CraftCosts()
            {
            }

            // The costs of a recipe, from its requirements.
            public CraftCosts(int craftingID)
            {
                foreach (cRequirement requirement in GetCraftingRequirement(craftingID))
                {
                    // A key strictly between none and COUNT is a currency. Any other positive key
                    // is an item id, and keys of 0 or below add no cost.
                    if (requirement.reqKey > (int)LocalUser.CurrencyEnum.none && requirement.reqKey < (int)LocalUser.CurrencyEnum.COUNT)
                    {
                        AddCurrencyCost(requirement.reqKey, requirement.reqVal);
                    }
                    else if (requirement.reqKey > 0)
                    {
                        AddItemCost(requirement.reqKey, requirement.reqVal);
                    }
                }
            }

            /// <summary>
            /// Null when the recipe has no currency cost; otherwise the first one in requirement
            /// order.
            /// </summary>
            public Cost firstCurrencyCost
            {
                get { return m_CurrencyCosts.Count > 0 ? m_CurrencyCosts[0] : null; }
            }

            public Cost firstItemCost
            {
                get { return m_ItemCosts.Count > 0 ? m_ItemCosts[0] : null; }
            }

            public void AddKeyCost(int key, int amount)
            {
                m_KeyCosts.Add(new Cost(key, amount));
            }

            public void AddCurrencyCost(int currency, int amount)
            {
                m_CurrencyCosts.Add(new Cost(currency, amount));
            }

            public void AddItemCost(int itemID, int amount)
            {
                m_ItemCosts.Add(new Cost(itemID, amount));
            }
        }

        /// <summary>
        /// The requirement rows of every recipe, held in one list. It is null until first use, and
        /// each lookup scans the whole list.
        /// </summary>
        private static List<cRequirement> s_Requirements = null;

        public static void Reset()
        {
            s_Requirements = null;
        }

        public static void init()
        {
            TextAsset textAsset = DBFileHelper.TestLoadFromAB("CraftingDB_Requirements");
            var objectSerializer = new ObjectSerializer<List<cRequirement>>();
            s_Requirements = objectSerializer.GetSerializedObjectFromTextAsset(textAsset);
        }

        public static List<cRequirement> GetCraftingRequirement(int craftingID)
        {
            if (s_Requirements == null)
                init();
            // FindAll builds a new list, so a recipe without requirements gives an empty list
            // rather than null.
            return s_Requirements.FindAll(requirement => requirement.craftingID == craftingID);
        }

        public static List<GSCraftingItem> GetCraftingItems(int craftingID)
        {
            return GSCraftingItem.ByCraftingId(craftingID);
        }

        // What a recipe gives; the packs among its results are opened in turn.
        public static List<QuantityChanceItem> FlattenCraftQC(int craftingID)
        {
            List<QuantityChanceItem> items = new List<QuantityChanceItem>();
            foreach (GSCraftingItem craftingItem in GSCraftingItem.ByCraftingId(craftingID))
            {
                GSItem item = ItemDB.GetItem(craftingItem.itemID);
                // A result whose item is not in ItemDB is left out.
                if (item == null)
                {
                    continue;
                }

                // A pack result is replaced by its contents, except when it has the recipe's own
                // id, which would call this method on the same id again without end. The pack
                // row's own chance and min/max are not carried into its contents; those keep their
                // own values.
                if (item.category == (int)global::ItemCategory.Pack && craftingItem.itemID != craftingID)
                {
                    items.AddRange(FlattenPackQC(craftingItem.itemID));
                }
                else
                {
                    items.Add(new QuantityChanceItem(item, craftingItem.chance, craftingItem.min, craftingItem.max, LocalUser.CurrencyEnum.none));
                }
            }

            return items;
        }

        // A pack is crafted by the recipe of its own id.
        public static List<QuantityChanceItem> FlattenPackQC(int itemID)
        {
            return FlattenCraftQC(itemID);
        }

        // What a multipurpose item gives: its give rows for sure, its chance rows by weight within
        // their chance group.
        public static List<QuantityChanceItem> FlattenMultipurposeQC(string nameID)
        {
            List<QuantityChanceItem> items = new List<QuantityChanceItem>();
            List<GSItemMultipurpose> rows = GSItemMultipurpose.ByNameID(nameID);
            // No rows for the name gives an empty list.
            if (rows == null)
            {
                return items;
            }

            // First pass: sum the weights of chance rows per chance group, so the second pass can
            // work out each row's share. A missing chance_group counts as group 0 and a missing
            // weight as 0.
            Dictionary<int, int> groupWeights = new Dictionary<int, int>();
            foreach (GSItemMultipurpose row in rows)
            {
                if (row.action_type == GSItemMultipurpose.ItemAction.chance)
                {
                    int group = row.chance_group ?? 0;
                    int weight = 0;
                    groupWeights.TryGetValue(group, out weight);
                    groupWeights[group] = weight + (row.weight ?? 0);
                }
            }

            foreach (GSItemMultipurpose row in rows)
            {
                float chance;
                if (row.action_type == GSItemMultipurpose.ItemAction.give)
                {
                    chance = 1f;
                }
                else if (row.action_type == GSItemMultipurpose.ItemAction.chance)
                {
                    // The key is always present, because the first pass added every chance row's
                    // group. Example: weights 1 and 3 in one group give a total of 4, so chances
                    // are 0.25 and 0.75. If every weight in a group is 0, each row gets 0 instead
                    // of a division by zero.
                    int total = groupWeights[row.chance_group ?? 0];
                    chance = total > 0 ? (float)(row.weight ?? 0) / total : 0f;
                }
                else
                {
                    // Rows with any other action add nothing.
                    continue;
                }

                // min defaults to 1 and max to min, so a row with neither gives exactly one.
                int min = row.min ?? 1;
                int max = row.max ?? min;
                if (row.currency_type.HasValue)
                {
                    // The currency item is built for the max amount, while the entry still carries
                    // the full min to max range.
                    GSItem currencyItem = GSItem.GetCurrency(row.currency_type.Value, max);
                    items.Add(new QuantityChanceItem(currencyItem, chance, min, max, row.currency_type.Value));
                }
                else if (!string.IsNullOrEmpty(row.item_nameid))
                {
                    // An unknown item name drops the row.
                    GSItem item = GSItem.ByNameId(row.item_nameid);
                    if (item != null)
                    {
                        items.Add(new QuantityChanceItem(item, chance, min, max, LocalUser.CurrencyEnum.none));
                    }
                }
            }

            return items;
        }

        public static List<QuantityChanceItem> FlattenItemQC(int itemID)
        {
            GSItem item = ItemDB.GetItem(itemID);
            if (item == null)
            {
                return new List<QuantityChanceItem>();
            }

            // Multipurpose items and packs expand; FlattenPackQC goes through the item's own
            // crafting recipe.
            if (item.category == (int)global::ItemCategory.MultipurposeItem)
            {
                return FlattenMultipurposeQC(item.name_id);
            }

            if (item.category == (int)global::ItemCategory.Pack)
            {
                return FlattenPackQC(itemID);
            }

            // Any other item stands for itself, once, with certainty.
            return new List<QuantityChanceItem> { new QuantityChanceItem(item, 1f, 1, 1, LocalUser.CurrencyEnum.none) };
        }

        public static List<QuantityChanceItem> FlattenStoreItemQC(GSStoreItems storeItem)
        {
            // A crafting id takes precedence over a multipurpose name when both are set; with
            // neither, the result is empty.
            if (storeItem.craftingID > 0)
            {
                return FlattenCraftQC(storeItem.craftingID);
            }

            if (!string.IsNullOrEmpty(storeItem.mpNameID))
            {
                return FlattenMultipurposeQC(storeItem.mpNameID);
            }

            return new List<QuantityChanceItem>();
        }

        // The items an item stands for; expand, when given, replaces each of them by a list.
        public static List<GSItem> FlattenItem(int itemID, Func<GSItem, List<GSItem>> expand = null)
        {
            return ToItems(FlattenItemQC(itemID), expand);
        }

        public static List<GSItem> FlattenPack(int itemID, Func<GSItem, List<GSItem>> expand = null)
        {
            return ToItems(FlattenPackQC(itemID), expand);
        }

        /// <summary>
        /// Chances and quantities are dropped: each result row gives one entry (or its expansion),
        /// whatever its quantity. Entries with a null item are skipped before expand is called.
        /// </summary>
        private static List<GSItem> ToItems(List<QuantityChanceItem> flattened, Func<GSItem, List<GSItem>> expand)
        {
            List<GSItem> items = new List<GSItem>();
            foreach (QuantityChanceItem qci in flattened)
            {
                if (qci.item == null)
                {
                    continue;
                }

                if (expand != null)
                {
                    items.AddRange(expand(qci.item));
                }
                else
                {
                    items.Add(qci.item);
                }
            }

            return items;
        }

        // One entry an item; with addQuantities the quantities of its entries add up.
        public static Dictionary<string, QuantityChanceItem> GroupLikeItems(List<QuantityChanceItem> items, bool addQuantities = true)
        {
            // Keyed by the item's id string. The first entry for an id is copied, so adding
            // quantities never changes the caller's objects.
            Dictionary<string, QuantityChanceItem> grouped = new Dictionary<string, QuantityChanceItem>();
            foreach (QuantityChanceItem qci in items)
            {
                if (qci.item == null)
                {
                    continue;
                }

                QuantityChanceItem existing = null;
                if (!grouped.TryGetValue(qci.item.id, out existing))
                {
                    grouped[qci.item.id] = new QuantityChanceItem(qci.item, qci.chance, qci.minQuantity, qci.maxQuantity, qci.currencyType);
                }
                else if (addQuantities)
                {
                    // Example: entries of 1–2 and 3–5 of one item become 4–7. The chance kept is
                    // the larger of the two, not a combined one. Without addQuantities, later
                    // duplicates are ignored and the first entry stands.
                    existing.minQuantity += qci.minQuantity;
                    existing.maxQuantity += qci.maxQuantity;
                    existing.chance = Mathf.Max(existing.chance, qci.chance);
                }
            }

            return grouped;
        }

        public static List<QuantityChanceItem> SortItemsByCategory(List<QuantityChanceItem> items)
        {
            // Sorting a copy leaves the caller's list in its order. List.Sort is not stable, so
            // items of the same category may come out in any order. Every entry needs a non-null
            // item, because the comparison reads item.category.
            List<QuantityChanceItem> sorted = new List<QuantityChanceItem>(items);
            sorted.Sort((x, y) => x.item.category.CompareTo(y.item.category));
            return sorted;
        }
    }
}
