/*
 * Each public method lays its arguments out as alternating keys and values for Send. Send builds a
 * dictionary from them, adds the current area, and passes it to Analytics.Instance.sendEvent.
 * AddEvent sends a payload that is already built, so it skips that packing, and SetUrl sends no
 * event at all. No call buffers or retries.
 */
using System.Collections.Generic;

// The game's analytics events: each call sends one named event, with what the caller gives, through
// Analytics (which adds the common attributes and hands it to the analytics services).
public class AnalyticsManager : Singleton<AnalyticsManager>
{
	// Where the player is ("village", "battle"), sent with the events.
	public string area;

	/// <summary>
	/// Sets a common attribute rather than sending an event, so the url goes out with later events
	/// through Analytics.
	/// </summary>
	public void SetUrl(string url)
	{
		Analytics.Instance.UpdateCommonAttribute("analytics_url", url);
	}

	public void DoEndpoints(string url, string assetBundleAddress, string serverAddress, string jsonAddress, string environment)
	{
		Send("endpoints", "url", url, "asset_bundle_address", assetBundleAddress, "server_address", serverAddress, "json_address", jsonAddress, "environment", environment);
	}

	public void DoError(string message, string extraInfo)
	{
		Send("error", "message", message, "info", extraInfo);
	}

	public void DoException(string logString, string stackTrace)
	{
		Send("exception", "message", logString, "stack_trace", stackTrace);
	}

	public void DoInstall()
	{
		Send("install");
	}

	public void DoSessionStart()
	{
		Send("session_start");
	}

	public void LoadScreen(float seconds, bool firstLoad)
	{
		Send("load_screen", "seconds", seconds, "first_load", firstLoad);
	}

	public void ServerCallFailure(string command, float seconds, string error)
	{
		Send("server_call_failure", "command", command, "seconds", seconds, "error", error);
	}

	public void ServerCallDelay(string command, float seconds)
	{
		Send("server_call_delay", "command", command, "seconds", seconds);
	}

	public void DoBattleStart(ServerObjects.ServerObj_Response response, string context, string mode, int battleID, List<int> heroIDs, int staminaCost)
	{
		// heroIDs is flattened to one string, so [3, 7, 12] becomes "3,7,12". A null list makes
		// string.Join throw before anything is sent.
		Send("battle_start", "context", context, "mode", mode, "battle_id", battleID, "heroes", string.Join(",", heroIDs), "stamina_cost", staminaCost);
	}

	public void DoBattleEnd(ServerObjects.ServerObj_Response response, bool win, string context, int battleID = 0)
	{
		// A battleID of 0 is still sent as a number, because only null values are dropped by Send.
		Send("battle_end", "win", win, "context", context, "battle_id", battleID);
	}

	// XP that a hero gained in battle with the share added by XP bonuses.
	public void DieHeroXPApplied(Character unit, int expGained, float pctApplied, int battleID)
	{
		Send("hero_xp_applied", "unit_id", unit.unitID, "class_id", unit.classID, "exp_gained", expGained, "pct_applied", pctApplied, "battle_id", battleID);
	}

	// The hero that an event die rolled into a picker slot, with the die (null when its static data
	// is missing).
	public void DieHeroRolled(ServerObjects.ServerObj_Response response, GSDiceEventItem die)
	{
		// A null die sends item id 0 and multiplier 0 instead of failing. response is read
		// directly, so it must not be null.
		Send("die_hero_rolled", "unit_id", response.unitID, "die_item_id", die != null ? die.itemID : 0, "xp_multiplier", die != null ? die.xpMultiplier : 0f);
	}

	public void DoTutorialStep(string step, int stepNumber)
	{
		Send("tutorial_step", "step", step, "step_number", stepNumber);
	}

	// The event's data from name/value pairs (a value not given is left out), with the area.
	private void Send(string eventName, params object[] pairs)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		for (int i = 0; i + 1 < pairs.Length; i += 2)
		{
			if (pairs[i + 1] != null)
			{
				data[(string)pairs[i]] = pairs[i + 1];
			}
		}
		if (area != null)
		{
			data["area"] = area;
		}
		Analytics.Instance.sendEvent(eventName, data);
	}

	public void PurchaseMade(string itemName, string storeType, int quantity, double cost, string currency, string detail = null, string currentTab = null, float price = 0f)
	{
		// detail and currentTab default to null and are then left out of the event. price is a
		// boxed float, so it is never null and always goes in.
		Send("purchase_made", "item", itemName, "store", storeType, "quantity", quantity, "cost", cost, "currency", currency, "detail", detail, "tab", currentTab, "price", price);
	}

	public void PurchaseFailed(string itemName, string storeType, int quantity, double cost, string currency, string detail = null, string currentTab = null)
	{
		Send("purchase_failed", "item", itemName, "store", storeType, "quantity", quantity, "cost", cost, "currency", currency, "detail", detail, "tab", currentTab);
	}

	public void IAPPurchased(UnityEngine.Purchasing.PurchaseEventArgs args)
	{
		// The product id is read through purchasedProduct.definition, so args, its product and the
		// definition must all be set.
		Send("iap_purchased", "product", args.purchasedProduct.definition.id);
	}

	public void IAPFailed(UnityEngine.Purchasing.PurchaseEventArgs args)
	{
		Send("iap_failed", "product", args.purchasedProduct.definition.id);
	}

	public void FreeShopRefreshTracking(string refresh)
	{
		Send("free_shop_refresh", "refresh", refresh);
	}

	// A tracking event that a menu built (its name and payload).
	public void AddEvent(TrackingEvent trackingEvent)
	{
		// Copying the payload into a new dictionary means adding area leaves the caller's payload
		// unchanged. Unlike Send, null values in the payload are kept.
		Dictionary<string, object> data = new Dictionary<string, object>(trackingEvent.Payload);
		if (area != null)
		{
			data["area"] = area;
		}
		Analytics.Instance.sendEvent(trackingEvent.Name, data);
	}

	public void DoTutorialWave(int battleID, int wave)
	{
		Send("tutorial_wave", "battle", battleID, "wave", wave);
	}

	public void DoSideQuestStart(ServerObjects.UserSideQuest sideQuest, List<int> unitIDs)
	{
		// A null side quest is sent as id 0. unitIDs goes in as the list itself, not joined into a
		// string as in DoBattleStart.
		Send("side_quest_start", "side_quest", sideQuest != null ? sideQuest.sideQuestID : 0, "units", unitIDs);
	}

	public void DoSideQuestEnd(ServerObjects.UserSideQuest sideQuest)
	{
		Send("side_quest_end", "side_quest", sideQuest != null ? sideQuest.sideQuestID : 0);
	}

	public void OnTowerFloorSkipped(int fromFloor, int toFloor)
	{
		Send("tower_floor_skipped", "from", fromFloor, "to", toFloor);
	}

	public void OnTalentLevelUp(GSTalent talent, Character character, int row, int column)
	{
		Send("talent_level_up", "talent", talent.id, "class", character.classID, "row", row, "column", column);
	}

	public void OnGearUpgraded(Character character, GSGearUpgrade upgrade)
	{
		Send("gear_upgraded", "class", character.classID, "upgrade", upgrade.id);
	}

	public void OnSharedHeroRequest(int floor, string restrictionID)
	{
		Send("shared_hero_request", "floor", floor, "restriction", restrictionID);
	}

	public void OnSharedHeroUpdate(int unitID, string action)
	{
		Send("shared_hero_update", "unit", unitID, "action", action);
	}

	public void OnFriendRequestSent(int friendUserID, int friendLevel, string source)
	{
		Send("friend_request_sent", "friend", friendUserID, "friend_level", friendLevel, "source", source);
	}

	public void OnFriendRequestReplied(int friendUserID, int friendLevel, bool accepted)
	{
		Send("friend_request_replied", "friend", friendUserID, "friend_level", friendLevel, "accepted", accepted);
	}

	public void OnFriendCoinExchanged(string direction, int collectable, int friendUserID)
	{
		Send("friend_coin", "direction", direction, "collectable", collectable, "friend", friendUserID);
	}

	public void GuildCreated()
	{
		Send("guild_created");
	}

	public void GuildJoined(bool joined)
	{
		Send("guild_joined", "joined", joined);
	}

	public void GuildLeft()
	{
		Send("guild_left");
	}

	public void GuildManagement(int playerID, int newRank, int oldRank)
	{
		Send("guild_management", "player", playerID, "new_rank", newRank, "old_rank", oldRank);
	}

	public void GuildDonate(ServerObjects.DonationData donation)
	{
		Send("guild_donate", "points", donation.points, "coins", donation.coins, "exp", donation.exp);
	}

	public void GuildRewardCollected(ServerObjects.GuildInfo guild)
	{
		Send("guild_reward_collected", "guild", guild.guildID);
	}

	public void GuildTitanChanged(int titanID)
	{
		Send("guild_titan_changed", "titan", titanID);
	}

	public void BountyGoalCollected(BountyEvent bountyEvent, GSBountyEventGoal goal)
	{
		// Both bountyEvent and goal are read directly, so neither may be null.
		Send("bounty_goal_collected", "event", bountyEvent.id, "goal", goal.id);
	}

	public void BountyWorldGoalCollected(BountyEvent bountyEvent)
	{
		Send("bounty_world_goal_collected", "event", bountyEvent.id);
	}
}
