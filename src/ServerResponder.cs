using System;
using System.Linq;
using ServerObjects;

// Takes a successful server response (ServerManager.WWWResponseReceived): brings the player's
// currencies, items, keys, stamina, experience, heroes, trophies, daily goals, bounty and progression events' progress up to what the response says,
// hands the guild's feeds to GuildManager and the guild gifts to the player, fills the raid event, VIP and gift
// package caches, then hands it to the callers.
public class ServerResponder
{
    public void ProcessWWWResponse(string source, string responseString, ServerObj_Response response, Action<string> callback, Action<ServerObj_Response> processedCallback)
    {
        LocalUser user = BlitzHelper.currentUser;
        if (user != null && response != null)
        {
            // The response holds the currencies' new totals.
            if (response.currency != null)
            {
                CurrencyManager.updateCurrency(response.currency, source);
            }
            if (response.itemsAdded != null)
            {
                foreach (itemsAddedObj item in response.itemsAdded)
                {
                    int count;
                    user.items.TryGetValue(item.itemID, out count);
                    user.items[item.itemID] = count + item.quantity;
                }
                ItemManager.ItemsChanged(source);
            }
            if (response.keysAdded != null)
            {
                foreach (keyObj key in response.keysAdded)
                {
                    int count;
                    user.keys.TryGetValue(key.keyID, out count);
                    user.keys[key.keyID] = count + key.quantity;
                }
            }
            // The stamina left counts from now; the experience gained adds to the player's level.
            if (response.stamina >= 0)
            {
                Singleton<StaminaManager>.Instance.UpdateStamina(response.stamina, DBTimeHelper.GetCurrentDBTimestamp(), source);
            }
            if (response.quickLootStamina >= 0)
            {
                Singleton<QuickLootStaminaManager>.Instance.UpdateQuickLootStamina(response.quickLootStamina, DBTimeHelper.GetCurrentDBTimestamp(), source);
            }
            if (response.userExpAdded != null)
            {
                foreach (int exp in response.userExpAdded)
                {
                    LevelManager.AddExp(exp);
                }
            }
            // Heroes added join the player's heroes before the callers look for them there.
            if (response.unitsAdded != null && response.unitsAdded.Count > 0)
            {
                UnitManager.UnitsAdded(response.unitsAdded, source);
            }
            // The heroes the message changed take the server's experience, rank and upgrades; the
            // menus that show them hold the same Character objects. The heroes' listeners hear of a
            // new experience, rank or gear; the talents menu refreshes itself.
            if (response.units != null)
            {
                bool changed = false;
                foreach (Unit unit in response.units.Values)
                {
                    Character character;
                    if (unit != null && user.units.TryGetValue(unit.unitID, out character))
                    {
                        changed |= character.exp != unit.exp || character.rank != unit.rank || GearLevels(character.upgrades) != GearLevels(unit.upgrades);
                        character.exp = unit.exp;
                        character.rank = unit.rank;
                        character.upgrades = unit.upgrades;
                    }
                }
                if (changed)
                {
                    UnitManager.UnitsUpdated(source);
                }
            }
            // The guild's activity log, chat, join requests and developer messages go to GuildManager, which
            // rebuilds its chat stack from them; the unopened titan chests and the player's guild gifts likewise.
            if (response.guildActivityLog != null || response.msgs != null || response.joinRequests != null || response.developerMessages != null)
            {
                GuildManager guilds = Singleton<GuildManager>.Instance;
                if (response.guildActivityLog != null)
                {
                    guilds.SetActivityLogs(response.guildActivityLog);
                }
                if (response.msgs != null)
                {
                    guilds.SetChatMessages(response.msgs);
                }
                if (response.joinRequests != null)
                {
                    guilds.SetJoinRequests(response.joinRequests);
                }
                if (response.developerMessages != null)
                {
                    guilds.SetDevMessages(response.developerMessages);
                }
                guilds.RebuildChatStack();
            }
            if (response.guildChests != null)
            {
                Singleton<GuildManager>.Instance.SetChests(response.guildChests);
            }
            if (response.gGifts != null)
            {
                user.SetGuildGifts(response.gGifts);
            }
            // A pvp match's end holds the player's trophies after it: the reward sequence shows them.
            if (response.numTrophies >= 0)
            {
                user.pvpTrophies = response.numTrophies;
            }
            // The player's daily goals, when what the reply answers moved them on.
            if (response.activeQuests != null)
            {
                user.activeQuests = response.activeQuests;
                QuestManager.Instance.UpdateNotifications(QuestManager.Instance.GetNewQuests());
            }
            // The bounties' kills and rewards taken, which the bounty menu reads.
            if (response.allBountyEventProgress != null)
            {
                user.UpdateBountyEventProgress(response.allBountyEventProgress);
            }
            // The progression events' progress (a raid's after its battle), which the raid's menus and trackers read.
            if (response.allProgressionEventProgress != null)
            {
                foreach (ProgressionEventProgress progress in response.allProgressionEventProgress.Values)
                {
                    user.UpdateProgressionEventProgress(progress);
                }
            }
            // RaidEventManager's callbacks read its cache, which must hold the reply by then.
            if (response.raidEventData != null)
            {
                RaidEventManager.Instance.UpdateCachedDataFromServer(response.raidEventData);
            }
            // The gift packages bought, as the server last told them.
            GiftPackageManager.Instance.UpdateCachedDataFromServer(response);
        }
        // The player's VIP points and rewards, as the server last told them: the login's too, which comes
        // before the player is made.
        if (response != null && response.vipData != null)
        {
            Singleton<VipManager>.Instance.UpdateCachedDataFromServer(response.vipData, source);
        }

        if (callback != null)
        {
            callback(responseString);
        }
        if (processedCallback != null)
        {
            processedCallback(response);
        }
    }

    static string GearLevels(UnitUpgrade upgrades)
    {
        if (upgrades == null || upgrades.upgrades == null || upgrades.upgrades.gear == null)
        {
            return string.Empty;
        }
        return string.Join(",", upgrades.upgrades.gear.OrderBy(kv => kv.Key).Select(kv => kv.Key + "=" + kv.Value));
    }
}
