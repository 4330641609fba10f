// The game server stand-in's answers for the heroes: experience potions, rank-ups, talents, gear and
// pets. Each answer is worked out from the request, the kept player and the game data the game reads
// (gsbindata: Item, ItemAttributes, Character, CharacterRankUp, LevelExperience, TalentPreset, Talent,
// TalentUnlock, TalentUpgradeCost, ItemMultipurpose, GearUpgrade, GearUpgradeRequirement,
// GearComponentUpgrade, Properties, Pet, PetCosts). A hero the message changed comes back in "units"
// as the login's user data holds it; items spent are told as negative itemsAdded.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    // A hero's upgrades as the game reads them (ServerObjects.UnitUpgrade): talent level (points bought),
    // points not yet spent, talent levels by talent group, gear levels by slot name.
    public class HeroUpgradeRecord
    {
        public int awakenedLevel;
        public int talentLevel;
        public int talentPoints;
        public Dictionary<string, int> talents = new Dictionary<string, int>();
        public Dictionary<string, int> gear = new Dictionary<string, int>();
    }

    // A pet the player owns; unitID 0 while it is not equipped.
    public class PetRecord
    {
        public int petID;
        public int itemID;
        public int unitID;
        public int level = 1;
        public int timesEquipped;
        public bool active;
    }

    public partial class Player
    {
        public Dictionary<int, HeroUpgradeRecord> heroUpgrades = new Dictionary<int, HeroUpgradeRecord>();
        public Dictionary<int, PetRecord> pets = new Dictionary<int, PetRecord>();
        public int nextPetID = 1;

        // A new account's pets: the "pets" of data/server/newuser.json, by pet item id.
        public void GiveStartPets(JObject start)
        {
            foreach (int itemID in start["pets"]?.ToObject<int[]>() ?? new int[0])
            {
                pets[nextPetID] = new PetRecord { petID = nextPetID, itemID = itemID };
                nextPetID++;
            }
        }
    }

    public partial class GameMessages
    {
        // The item category of the hero experience potions (LocalUser.ItemCategory.HERO_EXP_ITEM).
        const int ExpPotionCategory = 5;
        // The rune that a talent's golden rune cost is paid in: the first item of this category.
        const int GoldenRuneCategory = 35;
        const int Coins = 2;
        const int MaxPetsPerHero = 3;

        JToken CharacterOf(HeroRecord hero)
        {
            return CharacterByClass(hero.classID);
        }

        HeroUpgradeRecord UpgradesOf(int unitID)
        {
            if (!P.heroUpgrades.TryGetValue(unitID, out HeroUpgradeRecord up))
            {
                P.heroUpgrades[unitID] = up = new HeroUpgradeRecord();
            }
            return up;
        }

        // ---- the user data of the login (GameMessages.UserData): a hero's upgrades, the player's pets

        static JObject UpgradesJson(Player p, int unitID)
        {
            if (!p.heroUpgrades.TryGetValue(unitID, out HeroUpgradeRecord up))
            {
                return null;
            }
            return new JObject
            {
                ["unitID"] = unitID,
                ["awakenedLevel"] = up.awakenedLevel,
                ["talentLevel"] = up.talentLevel,
                ["talentPoints"] = up.talentPoints,
                ["upgrades"] = new JObject { ["talents"] = JObject.FromObject(up.talents), ["gear"] = JObject.FromObject(up.gear) },
            };
        }

        static JObject PetsJson(Player p)
        {
            PlayerStore store = Program.Messages.Store;
            var pets = new JObject();
            foreach (PetRecord pet in p.pets.Values)
            {
                pets[pet.petID.ToString()] = PetJson(pet, store);
            }
            return pets;
        }

        // A pet as the game reads it (Pet): the record, with the coins of its next level and its sale
        // price from its gsbindata/Pet row (upgradeCost and sellPrice per level).
        static JObject PetJson(PetRecord pet, PlayerStore store)
        {
            JToken row = ((store.ReadData(Bundles + "gsbindata/Pet.json") as JObject) ?? new JObject())
                .Properties().Select(p => p.Value).FirstOrDefault(r => (int?)r["itemID"] == pet.itemID);
            return new JObject
            {
                ["petID"] = pet.petID,
                ["itemID"] = pet.itemID,
                ["unitID"] = pet.unitID,
                ["level"] = pet.level,
                ["timesEquipped"] = pet.timesEquipped,
                ["active"] = pet.active,
                ["upgradeCost"] = ((int?)row?["upgradeCost"] ?? 0) * pet.level,
                ["sellPrice"] = ((float?)row?["sellPrice"] ?? 0f) * pet.level,
            };
        }

        JObject WithUnit(JObject answer, int unitID)
        {
            HeroRecord hero = P.units[unitID];
            answer["units"] = new JObject
            {
                [unitID.ToString()] = new JObject
                {
                    ["unitID"] = unitID,
                    ["classID"] = hero.classID,
                    ["exp"] = hero.exp,
                    ["rank"] = hero.rank,
                    ["name"] = hero.name,
                    ["unitKeys"] = JObject.FromObject(hero.unitKeys),
                    ["upgrades"] = UpgradesJson(P, unitID),
                },
            };
            return answer;
        }

        // ---- levels: gsbindata/LevelExperience gives the experience from each level to the next by
        // rarity; a rank opens ten levels.

        int LevelOf(int rarity, int exp)
        {
            int level = 1, sum = 0;
            foreach (JToken row in Rows("LevelExperience").OrderBy(r => (int)r["level"]))
            {
                int next = (int?)row["toNextByRarity"]?[rarity.ToString()] ?? 0;
                if (next <= 0 || sum + next > exp)
                {
                    break;
                }
                sum += next;
                level = (int)row["level"] + 1;
            }
            return level;
        }

        int ExpToLevel(int rarity, int level)
        {
            return Rows("LevelExperience").Where(r => (int)r["level"] < level).Sum(r => (int?)r["toNextByRarity"]?[rarity.ToString()] ?? 0);
        }

        int HeroLevel(HeroRecord hero)
        {
            int rarity = (int?)CharacterOf(hero)?["rarity"] ?? 1;
            return Math.Min(LevelOf(rarity, hero.exp), hero.rank * 10);
        }

        // ---- experience potions: each potion gives the val1 of its gsbindata/ItemAttributes rows (as
        // the potion list shows it); experience past the top level of the hero's rank is not kept.

        [Message("village.consumeUnitEXPItem")]
        JObject ConsumeExpItem(JObject msg)
        {
            return UseExpItems(int.Parse((string)msg["unitID"]), new Dictionary<int, int> { { int.Parse((string)msg["itemID"]), 1 } });
        }

        [Message("village.consumeUnitEXPItemsWithQuantities")]
        JObject ConsumeExpItemsWithQuantities(JObject msg)
        {
            return UseExpItems(int.Parse((string)msg["unitID"]), msg["items"].ToObject<Dictionary<int, int>>());
        }

        JObject UseExpItems(int unitID, Dictionary<int, int> use)
        {
            if (!P.units.TryGetValue(unitID, out HeroRecord hero))
            {
                return Fail("unknown unit " + unitID);
            }
            JObject items = Table("Item");
            int gained = 0;
            foreach (var kv in use)
            {
                if ((int?)items[kv.Key.ToString()]?["category"] != ExpPotionCategory || kv.Value < 1)
                {
                    return Fail("not an experience potion " + kv.Key);
                }
                if (!P.items.TryGetValue(kv.Key, out int have) || have < kv.Value)
                {
                    return Fail("not enough of " + kv.Key);
                }
                gained += Rows("ItemAttributes").Where(a => (int?)a["item_id"] == kv.Key).Sum(a => (int?)a["val1"] ?? 0) * kv.Value;
            }
            int rarity = (int?)CharacterOf(hero)?["rarity"] ?? 1;
            int top = ExpToLevel(rarity, hero.rank * 10);
            if (hero.exp >= top)
            {
                return Fail("hero at the top level of its rank");
            }
            var itemsAdded = new Dictionary<int, int>();
            foreach (var kv in use)
            {
                ChangeItem(kv.Key, -kv.Value, itemsAdded);
            }
            hero.exp = Math.Min(hero.exp + gained, top);
            var answer = Ok();
            answer["unitID"] = unitID;
            answer["itemsAdded"] = ItemsAdded(itemsAdded);
            return WithUnit(answer, unitID);
        }

        // ---- rank-up: the coins and hero tokens of the gsbindata/CharacterRankUp row for the hero's
        // rarity and next rank (a row naming the hero's id first, then one naming none).

        [Message("village.rankUpUnit")]
        JObject RankUpHero(JObject msg)
        {
            int unitID = (int)msg["unitID"];
            if (!P.units.TryGetValue(unitID, out HeroRecord hero))
            {
                return Fail("unknown unit " + unitID);
            }
            JToken character = CharacterOf(hero);
            if (character == null)
            {
                return Fail("unknown hero class " + hero.classID);
            }
            var rows = Rows("CharacterRankUp").Where(r => (int?)r["rarity"] == (int?)character["rarity"] && (int?)r["nextRank"] == hero.rank + 1).ToList();
            JToken cost = rows.FirstOrDefault(r => (string)r["overrideCharacterID"] == (string)character["id"])
                ?? rows.FirstOrDefault(r => string.IsNullOrEmpty((string)r["overrideCharacterID"]));
            if (cost == null)
            {
                return Fail("no rank above " + hero.rank);
            }
            int coins = (int?)cost["coinCost"] ?? 0;
            int tokens = (int?)cost["tokenQuantity"] ?? 0;
            int tokenItem = (int?)character["tokenItemID"] ?? 0;
            if (Have(Coins) < coins || Have(tokenItem) < tokens)
            {
                return Fail("not enough to rank up");
            }
            var itemsAdded = new Dictionary<int, int>();
            Take(Coins, coins, itemsAdded);
            Take(tokenItem, tokens, itemsAdded);
            hero.rank++;
            var answer = Ok();
            answer["unitID"] = unitID;
            return WithUnit(WithRewards(answer, itemsAdded, new JObject()), unitID);
        }

        long Have(int key)
        {
            return IsCurrency(key) ? (P.currency.TryGetValue(key, out long c) ? c : 0) : (P.items.TryGetValue(key, out int i) ? i : 0);
        }

        void Take(int key, int amount, Dictionary<int, int> itemsAdded)
        {
            if (amount <= 0)
            {
                return;
            }
            if (IsCurrency(key))
            {
                P.currency[key] = Have(key) - amount;
            }
            else
            {
                ChangeItem(key, -amount, itemsAdded);
            }
        }

        void Give(int key, int amount, Dictionary<int, int> itemsAdded)
        {
            if (IsCurrency(key))
            {
                P.currency[key] = Have(key) + amount;
            }
            else if (amount > 0)
            {
                ChangeItem(key, amount, itemsAdded);
            }
        }

        int ItemIDByNameID(string nameID)
        {
            return Rows("Item").Where(i => (string)i["name_id"] == nameID).Select(i => int.Parse((string)i["id"])).FirstOrDefault();
        }

        // The rows of a gsbindata/ItemMultipurpose name of an action (1 consume, 2 give) as currency or
        // item ids and amounts (their max).
        List<KeyValuePair<int, int>> Multipurpose(string nameID, int action)
        {
            var list = new List<KeyValuePair<int, int>>();
            foreach (JToken row in Rows("ItemMultipurpose").Where(r => (string)r["name_id"] == nameID && (int?)r["action_type"] == action))
            {
                int amount = (int?)row["max"] ?? 0;
                if (row["currency_type"] != null && row["currency_type"].Type != JTokenType.Null)
                {
                    list.Add(new KeyValuePair<int, int>((int)row["currency_type"], amount));
                }
                if (!string.IsNullOrEmpty((string)row["item_nameid"]))
                {
                    list.Add(new KeyValuePair<int, int>(ItemIDByNameID((string)row["item_nameid"]), amount));
                }
            }
            return list;
        }

        // ---- talents: a talent point (talent level) costs the consume rows of the
        // gsbindata/TalentUpgradeCost row for the next level, the hero's affinity and rarity, while the
        // hero's level has that many points unlocked (gsbindata/TalentUnlock); a talent of the
        // affinity's tree (gsbindata/TalentPreset) takes its cost in points and golden runes, while its
        // column is unlocked and it is below its top level (gsbindata/Talent); a refund takes the
        // talents and the points back and gives the return rows of the talent level's cost row.

        JToken TalentCost(JToken character, int level)
        {
            return Rows("TalentUpgradeCost").FirstOrDefault(r => (int?)r["level"] == level && (string)r["property"] == (string)character["affinity"] && (int?)r["rarity"] == (int?)character["rarity"]);
        }

        int TalentUnlocked(int rarity, int heroLevel, string what)
        {
            return Rows("TalentUnlock").Where(u => (int?)u["rarity"] == rarity && ((int?)u["heroLevel"] ?? 0) <= heroLevel).Select(u => (int?)u[what] ?? 0).DefaultIfEmpty(0).Max();
        }

        [Message("talent.buyTalentPoint")]
        JObject BuyTalentPoint(JObject msg)
        {
            int unitID = (int)msg["unitID"];
            if (!P.units.TryGetValue(unitID, out HeroRecord hero) || CharacterOf(hero) == null)
            {
                return Fail("unknown unit " + unitID);
            }
            JToken character = CharacterOf(hero);
            HeroUpgradeRecord up = UpgradesOf(unitID);
            if (up.talentLevel >= TalentUnlocked((int)character["rarity"], HeroLevel(hero), "talentPoints"))
            {
                return Fail("no talent point open at the hero's level");
            }
            JToken cost = TalentCost(character, up.talentLevel + 1);
            if (cost == null)
            {
                return Fail("no talent point above " + up.talentLevel);
            }
            var pay = Multipurpose((string)cost["costItemMpNameID"], 1);
            if (pay.Any(kv => Have(kv.Key) < kv.Value))
            {
                return Fail("not enough for a talent point");
            }
            var itemsAdded = new Dictionary<int, int>();
            foreach (var kv in pay)
            {
                Take(kv.Key, kv.Value, itemsAdded);
            }
            up.talentLevel++;
            up.talentPoints++;
            return WithUnit(WithRewards(Ok(), itemsAdded, new JObject()), unitID);
        }

        [Message("talent.upgradeTalent")]
        JObject UpgradeTalent(JObject msg)
        {
            int unitID = (int)msg["unitID"];
            string group = (string)msg["talentGroup"];
            if (!P.units.TryGetValue(unitID, out HeroRecord hero) || CharacterOf(hero) == null)
            {
                return Fail("unknown unit " + unitID);
            }
            JToken character = CharacterOf(hero);
            var tree = Rows("TalentPreset").Where(t => (string)t["affinity"] == (string)character["affinity"]).ToList();
            JToken node = tree.FirstOrDefault(t => (string)t["talentGroupID"] == group);
            if (node == null)
            {
                return Fail("no talent " + group + " for " + character["affinity"]);
            }
            // The node's column within its row, as the game counts it.
            int column = tree.Where(t => (int)t["row"] == (int)node["row"]).OrderBy(t => (int)t["column"]).ToList().IndexOf(node);
            if (column >= TalentUnlocked((int)character["rarity"], HeroLevel(hero), "unlockedColumns"))
            {
                return Fail("talent " + group + " not unlocked");
            }
            HeroUpgradeRecord up = UpgradesOf(unitID);
            up.talents.TryGetValue(group, out int level);
            int top = Rows("Talent").Where(t => (string)t["groupID"] == group).Select(t => (int?)t["level"] ?? 0).DefaultIfEmpty(0).Max();
            if (level >= top)
            {
                return Fail("talent " + group + " at its top level");
            }
            int points = (int?)node["cost"] ?? 0;
            int runes = (int?)node["goldenRuneCost"] ?? 0;
            int runeItem = Rows("Item").Where(i => (int?)i["category"] == GoldenRuneCategory).Select(i => int.Parse((string)i["id"])).FirstOrDefault();
            if (up.talentPoints < points || (runes > 0 && Have(runeItem) < runes))
            {
                return Fail("not enough for talent " + group);
            }
            var itemsAdded = new Dictionary<int, int>();
            Take(runeItem, runes, itemsAdded);
            up.talentPoints -= points;
            up.talents[group] = level + 1;
            return WithUnit(WithRewards(Ok(), itemsAdded, new JObject()), unitID);
        }

        [Message("talent.refundTalents")]
        JObject RefundTalents(JObject msg)
        {
            int unitID = (int)msg["unitID"];
            if (!P.units.TryGetValue(unitID, out HeroRecord hero) || CharacterOf(hero) == null)
            {
                return Fail("unknown unit " + unitID);
            }
            HeroUpgradeRecord up = UpgradesOf(unitID);
            if (up.talentLevel < 1)
            {
                return Fail("no talents to refund");
            }
            JToken cost = TalentCost(CharacterOf(hero), up.talentLevel);
            var itemsAdded = new Dictionary<int, int>();
            foreach (var kv in cost == null ? new List<KeyValuePair<int, int>>() : Multipurpose((string)cost["returnItemMpNameID"], 2))
            {
                Give(kv.Key, kv.Value, itemsAdded);
            }
            up.talentLevel = 0;
            up.talentPoints = 0;
            up.talents.Clear();
            return WithUnit(WithRewards(Ok(), itemsAdded, new JObject()), unitID);
        }

        // ---- gear: an upgrade (gsbindata/GearUpgrade, the hero's rarity, its slot's next level) takes
        // the forge dust (the item of the "forge dust itemID" property), slot fragments and the essence of
        // the hero's affinity of its gsbindata/GearUpgradeRequirement row; what the player lacks of the
        // fragments or the essence is crafted from the item below it (gsbindata/GearComponentUpgrade:
        // that many of it and coins for each one crafted), as the game's crafting popup counts it.

        [Message("gear.upgradeGear")]
        JObject UpgradeGear(JObject msg)
        {
            int unitID = (int)msg["unitID"];
            string upgradeID = (string)msg["upgradeID"];
            if (!P.units.TryGetValue(unitID, out HeroRecord hero) || CharacterOf(hero) == null)
            {
                return Fail("unknown unit " + unitID);
            }
            JToken character = CharacterOf(hero);
            JToken upgrade = Table("GearUpgrade")[upgradeID];
            if (upgrade == null || (int?)upgrade["characterRarity"] != (int?)character["rarity"])
            {
                return Fail("unknown gear upgrade " + upgradeID);
            }
            string slot = (string)upgrade["gearSlot"];
            HeroUpgradeRecord up = UpgradesOf(unitID);
            up.gear.TryGetValue(slot, out int level);
            int next = (int)upgrade["gearLevel"];
            if (next != level + 1)
            {
                return Fail("gear " + slot + " is at level " + level);
            }
            JToken req = Rows("GearUpgradeRequirement").FirstOrDefault(r => (int?)r["gearLevel"] == next && (string)r["gearSlot"] == slot && (int?)r["characterRarity"] == (int?)character["rarity"]);
            if (req == null)
            {
                return Fail("no requirements for gear " + slot + " level " + next);
            }
            var need = new Dictionary<int, int>();
            int coins = 0;
            need[(int)PropertyNumber("forge dust itemID")] = (int?)req["requiredForgeDust"] ?? 0;
            string essence = (string)req[((string)character["affinity"]).ToLowerInvariant() + "EssenceItemID"];
            foreach (var part in new[] { ((string)req["slotFragmentItemID"], (int?)req["requiredSlotFragments"] ?? 0), (essence, (int?)req["requiredPropertyEssences"] ?? 0) })
            {
                if (!int.TryParse(part.Item1, out int itemID))
                {
                    return Fail("gear " + slot + " level " + next + " names no item");
                }
                if (!Craftable(itemID, part.Item2, need, ref coins))
                {
                    return Fail("not enough to upgrade gear " + slot);
                }
            }
            need[Coins] = (need.TryGetValue(Coins, out int c) ? c : 0) + coins;
            if (need.Any(kv => Have(kv.Key) < kv.Value))
            {
                return Fail("not enough to upgrade gear " + slot);
            }
            var itemsAdded = new Dictionary<int, int>();
            foreach (var kv in need)
            {
                Take(kv.Key, kv.Value, itemsAdded);
            }
            up.gear[slot] = next;
            return WithUnit(WithRewards(Ok(), itemsAdded, new JObject()), unitID);
        }

        // Adds to need what count of the item takes: the player's own first, the rest crafted from the
        // item below it, as deep as the recipes go; false when the recipes run out.
        bool Craftable(int itemID, int count, Dictionary<int, int> need, ref int coins)
        {
            int owned = (int)Math.Max(0, Have(itemID) - (need.TryGetValue(itemID, out int n) ? n : 0));
            int use = Math.Min(owned, count);
            need[itemID] = (need.TryGetValue(itemID, out int had) ? had : 0) + use;
            int missing = count - use;
            if (missing == 0)
            {
                return true;
            }
            string nameID = (string)Table("Item")[itemID.ToString()]?["name_id"];
            JToken recipe = Rows("GearComponentUpgrade").FirstOrDefault(r => (string)r["itemNameID"] == nameID);
            if (recipe == null)
            {
                return false;
            }
            coins += ((int?)recipe["currencyCost"] ?? 0) * missing;
            return Craftable(ItemIDByNameID((string)recipe["requireItemToCraft"]), ((int?)recipe["requireItemQuantity"] ?? 1) * missing, need, ref coins);
        }

        // ---- pets: an equip costs the coins of the gsbindata/PetCosts row for the times the pet was
        // equipped (a hero wears three at most); a hero's active pet is one of its own; a level costs the
        // pet's upgradeCost and stops at its hero's level; a sale gives the pet's sellPrice.

        PetRecord PetOf(JObject msg)
        {
            return P.pets.TryGetValue((int?)msg["petID"] ?? 0, out PetRecord pet) ? pet : null;
        }

        [Message("village.equipPetMulti")]
        JObject EquipPet(JObject msg)
        {
            PetRecord pet = PetOf(msg);
            int unitID = (int?)msg["unitID"] ?? 0;
            if (pet == null || !P.units.ContainsKey(unitID))
            {
                return Fail("unknown pet or hero");
            }
            if (pet.unitID != unitID && P.pets.Values.Count(p => p.unitID == unitID) >= MaxPetsPerHero)
            {
                return Fail("hero " + unitID + " wears " + MaxPetsPerHero + " pets");
            }
            JToken cost = Rows("PetCosts").FirstOrDefault(r => (int?)r["times_equipped"] == pet.timesEquipped)
                ?? Rows("PetCosts").OrderBy(r => (int?)r["times_equipped"] ?? 0).LastOrDefault();
            int coins = (int?)cost?["cost"] ?? 0;
            if (Have(Coins) < coins)
            {
                return Fail("not enough coins to equip");
            }
            Take(Coins, coins, new Dictionary<int, int>());
            pet.unitID = unitID;
            pet.timesEquipped++;
            var answer = Ok();
            answer["equips"] = pet.timesEquipped;
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        [Message("village.activatePetMulti")]
        JObject ActivatePet(JObject msg)
        {
            PetRecord pet = PetOf(msg);
            if (pet == null || pet.unitID == 0 || pet.unitID != ((int?)msg["unitID"] ?? 0))
            {
                return Fail("pet not on that hero");
            }
            foreach (PetRecord other in P.pets.Values.Where(p => p.unitID == pet.unitID))
            {
                other.active = other == pet;
            }
            return Ok();
        }

        [Message("village.unequipPetMulti")]
        JObject UnequipPet(JObject msg)
        {
            PetRecord pet = PetOf(msg);
            if (pet == null || pet.unitID == 0)
            {
                return Fail("pet not equipped");
            }
            pet.unitID = 0;
            pet.active = false;
            var answer = Ok();
            answer["pets"] = PetsJson(P);
            return answer;
        }

        [Message("village.upgradePetMulti")]
        JObject UpgradePet(JObject msg)
        {
            PetRecord pet = PetOf(msg);
            int count = (int?)msg["upgradeCount"] ?? 1;
            if (pet == null || pet.unitID == 0 || count < 1)
            {
                return Fail("pet not equipped");
            }
            if (pet.level + count > HeroLevel(P.units[pet.unitID]))
            {
                return Fail("pet above its hero's level");
            }
            int coins = 0;
            for (int n = 0; n < count; n++)
            {
                coins += (int)PetJson(new PetRecord { itemID = pet.itemID, level = pet.level + n }, Store)["upgradeCost"];
            }
            if (Have(Coins) < coins)
            {
                return Fail("not enough coins to upgrade");
            }
            Take(Coins, coins, new Dictionary<int, int>());
            pet.level += count;
            var answer = Ok();
            answer["petUpgraded"] = PetJson(pet, Store);
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        [Message("village.sellPetMulti")]
        JObject SellPets(JObject msg)
        {
            int[] ids = msg["petIDs"]?.ToObject<int[]>() ?? new int[0];
            if (ids.Length == 0 || ids.Any(id => !P.pets.TryGetValue(id, out PetRecord p) || p.unitID != 0))
            {
                return Fail("pets not owned or equipped");
            }
            var removed = new JArray();
            foreach (int id in ids.Distinct())
            {
                int price = (int)Math.Round((float)PetJson(P.pets[id], Store)["sellPrice"]);
                Give(Coins, price, null);
                P.pets.Remove(id);
                removed.Add(new JObject { ["petID"] = id, ["unitID"] = 0, ["sellValue"] = price });
            }
            var answer = Ok();
            answer["petsRemoved"] = removed;
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }
    }
}
