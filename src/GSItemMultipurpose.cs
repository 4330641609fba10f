/*
 * Holds multipurpose item rows and answers lookups by name_id through three static indexes, each
 * built from the shared data set on first use. Cost folds the consume rows that have a max into
 * one CraftCosts per name_id. ByNameID groups every named row per name_id, and ActionByNameID
 * further splits the rows by action type. Each index is filled only while it is empty, so
 * OnClearStaticCache must empty all three for the next lookup to rebuild them. Instance helpers
 * format a row's quantity range and resolve the character that a token item rewards.
 */
using System.Collections.Generic;

using DB;

using UnityEngine;

using Newtonsoft.Json;

using UnityExtensions;

[System.Serializable]
public class GSItemMultipurpose : GSStaticData<GSItemMultipurpose> {
	
	public enum ItemAction {
		
		consume = 1,
		give = 2,
		chance = 3,
	}
	
	public string name_id;
	public ItemAction action_type;
	public int? chance_group;
	
	public LocalUser.CurrencyEnum? currency_type;
	public int? user_key;
	public string item_nameid;
	
	public string multipurpose_name_id;
	public int? min;
	public int? max;
	public int? weight;

	private static Dictionary<string, List<GSItemMultipurpose>> s_ByNameId = new Dictionary<string, List<GSItemMultipurpose>>();
	private static Dictionary<string, Dictionary<ItemAction, List<GSItemMultipurpose>>> s_ActionByNameId = new Dictionary<string, Dictionary<ItemAction, List<GSItemMultipurpose>>>();

	private string overrideNameId;

	public string OverrideNameId
	{
		get
		{
			return this.overrideNameId;
		}
		set
		{
			this.overrideNameId = value;
		}
	}

	#region Class Functions
	
	private const string CURRENCY_SINGLE_FORMAT = "{0}";
	private const string CURRENCY_MULTIPLE_FORMAT = "{0}-{1}";
	private const string ITEM_SINGLE_FORMAT = "x{0}";
	private const string ITEM_MULTIPLE_FORMAT = "x{0}-{1}";

	public static Dictionary<string, CraftingDB.CraftCosts> s_Costs = new Dictionary<string, CraftingDB.CraftCosts>();

	/// <summary>
	/// Builds s_Costs on the first call with loaded data by scanning every consume row that has a
	/// max. That max is the amount charged, and a single row can add a key cost, a currency cost
	/// and an item cost at once. Rows sharing a name_id add into one CraftCosts. The cached
	/// instance itself is returned, so all callers share it. An unknown name or unloaded data
	/// yields a fresh empty CraftCosts.
	/// </summary>
	public static CraftingDB.CraftCosts Cost(string nameid)
	{
		if (data != null)
		{
			if (s_Costs.Count <= 0)
			{
				foreach (GSItemMultipurpose gsItemMultipurpose in data.Values) 
				{
					if (gsItemMultipurpose.action_type == ItemAction.consume && gsItemMultipurpose.max != null)
					{
						if (!s_Costs.ContainsKey(gsItemMultipurpose.name_id))
						{
							s_Costs.Add(gsItemMultipurpose.name_id, new CraftingDB.CraftCosts());
						}

						if (gsItemMultipurpose.user_key != null)
						{
							s_Costs[gsItemMultipurpose.name_id].AddKeyCost(gsItemMultipurpose.user_key.Value, (int)gsItemMultipurpose.max);
						}

						if (gsItemMultipurpose.currency_type != null)
						{
							s_Costs[gsItemMultipurpose.name_id].AddCurrencyCost((int)gsItemMultipurpose.currency_type.Value, (int)gsItemMultipurpose.max);
						}

						if (!string.IsNullOrEmpty (gsItemMultipurpose.item_nameid)) 
						{
							// An item name that GSItem cannot resolve adds no cost and raises no
							// error.
							GSItem gsItem = GSItem.ByNameId(gsItemMultipurpose.item_nameid);
							if (gsItem != null)
							{
								s_Costs[gsItemMultipurpose.name_id].AddItemCost(gsItem.ID, (int)gsItemMultipurpose.max);
							}
						}
					}
				}
			}

			if (s_Costs.ContainsKey(nameid))
			{
				return s_Costs[nameid];
			}
		}
		return new CraftingDB.CraftCosts();

	}

	/// <summary>
	/// Returns the cached list itself, in data enumeration order. An unknown name logs an error and
	/// returns null; unloaded data returns null without logging.
	/// </summary>
	public static List<GSItemMultipurpose> ByNameID(string nameId)
	{
		if (GSStaticData<GSItemMultipurpose>.data != null)
		{
			if (s_ByNameId.Count <= 0)
			{
				foreach (GSItemMultipurpose gsItemMultipurpose in GSStaticData<GSItemMultipurpose>.data.Values) 
				{
					// Rows without a name_id are left out here; rows with an empty name_id are
					// still indexed by ActionByNameID.
					if (!string.IsNullOrEmpty(gsItemMultipurpose.name_id))
					{
						if (s_ByNameId.ContainsKey(gsItemMultipurpose.name_id))
						{
							s_ByNameId[gsItemMultipurpose.name_id].Add(gsItemMultipurpose);
						}
						else
						{
							s_ByNameId.Add(gsItemMultipurpose.name_id, new List<GSItemMultipurpose>());

							s_ByNameId[gsItemMultipurpose.name_id].Add(gsItemMultipurpose);
						}
					}
				}
			}

			if (s_ByNameId.ContainsKey(nameId))
			{
				return s_ByNameId[nameId];
			}
			Debug.LogError("multipurpose item with name " + nameId + " was not found!");
		}

		return null;
	}

	/// <summary>
	/// Unlike ByNameID, this never returns null. A known name without the requested action gives an
	/// empty list with no log, and an unknown name logs an error and gives an empty list. Found
	/// lists are the cached ones, so adding to them changes the index.
	/// </summary>
	public static List<GSItemMultipurpose> ActionByNameID(string nameId, ItemAction action)
	{
		if (GSStaticData<GSItemMultipurpose>.data != null)
		{
			if (s_ActionByNameId.Count <= 0)
			{
				foreach (GSItemMultipurpose gsItemMultipurpose in GSStaticData<GSItemMultipurpose>.data.Values) 
				{
					if (gsItemMultipurpose.name_id == null) continue;
					if (s_ActionByNameId.ContainsKey(gsItemMultipurpose.name_id))
					{
						if (s_ActionByNameId[gsItemMultipurpose.name_id].ContainsKey(gsItemMultipurpose.action_type))
						{
							s_ActionByNameId[gsItemMultipurpose.name_id][gsItemMultipurpose.action_type].Add(gsItemMultipurpose);
						}
						else
						{
							s_ActionByNameId[gsItemMultipurpose.name_id].Add(gsItemMultipurpose.action_type, new List<GSItemMultipurpose>());
							s_ActionByNameId[gsItemMultipurpose.name_id][gsItemMultipurpose.action_type].Add(gsItemMultipurpose);
						}
					}
					else
					{
						s_ActionByNameId.Add(gsItemMultipurpose.name_id, new Dictionary<ItemAction, List<GSItemMultipurpose>>());
						s_ActionByNameId[gsItemMultipurpose.name_id].Add(gsItemMultipurpose.action_type, new List<GSItemMultipurpose>());
						s_ActionByNameId[gsItemMultipurpose.name_id][gsItemMultipurpose.action_type].Add(gsItemMultipurpose);
					}
				}
			}

			if (s_ActionByNameId.ContainsKey(nameId))
			{
				if (s_ActionByNameId[nameId].ContainsKey(action))
				{
					return s_ActionByNameId[nameId][action];
				}
				return new List<GSItemMultipurpose>();
			}
			Debug.LogError("multipurpose item with name " + nameId + " was not found!");
		}

		return new List<GSItemMultipurpose>();
	}

	#endregion

	#region Class Imp Functions

	/// <summary>
	/// Empties the three indexes so the next Cost, ByNameID or ActionByNameID call rebuilds them
	/// from the current data.
	/// </summary>
	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();

		s_ByNameId.Clear ();
		s_ActionByNameId.Clear();
		s_Costs.Clear ();

	}

	/// <summary>
	/// Picks a single or range format by comparing min and max, with null read as 0; currency rows
	/// drop the x prefix. Example: a currency row with min 2 and max 5 gives "2-5", an item row
	/// with min 3 and max 3 gives "x3", and an item row with both null gives "x0".
	/// </summary>
	public string GetQuantityString()
	{
		System.Text.StringBuilder formatString = new System.Text.StringBuilder();

		if ((min ?? 0) == (max ?? 0))
		{
			formatString.Append(this.currency_type != null ? CURRENCY_SINGLE_FORMAT : ITEM_SINGLE_FORMAT);
		}
		else
		{
			formatString.Append(this.currency_type != null ? CURRENCY_MULTIPLE_FORMAT : ITEM_MULTIPLE_FORMAT);
		}
		return string.Format(formatString.ToString(), min ?? 0, max ?? 0);
	}

	/// <summary>
	/// Gets the character reward from the character attribute on the character token. <para/>
	/// If the item does not have a character token, it returns null.
	/// </summary>
	public GSCharacter GetCharacter()
	{
		GSItem item = GSItem.ByNameId(this.item_nameid);
		if (item == null) return null;

		if (item.category != (int)GSItem.CATEGORY.TOKEN) return null;

		List<GSItemAttributes> attribs = ItemDB.GetItemAttributes(item.ID);
		if (attribs == null || attribs.Count <= 0) return null;

		// Only the first attribute is read: a non-empty stringValA is used as a character ID,
		// otherwise val1 is used as a class ID.
		if (!string.IsNullOrEmpty(attribs[0].stringValA))
		{
			return GSCharacter.ByID(attribs[0].stringValA);
		}

		return GSCharacter.ByClassID(attribs[0].val1);
	}

	/// <summary>
	/// Gets the character reward from the character token item of the multi item.
	/// </summary>
	public GSCharacter GetCharacterToken()
	{
		GSItem item = GSItem.ByNameId(item_nameid);
		if (item == null) return null;

		// Unlike GetCharacter, this resolves by the item's own ID and requires the CHARACTER_TOKEN
		// category rather than TOKEN.
		if (item.category != (int)GSItem.CATEGORY.CHARACTER_TOKEN) return null;

		return GSCharacter.ByTokenID(item.ID);
	}

	#endregion
}
