/*
 * Indexes tiered gacha item rows into lists by event id and by box id, and sums their quantities
 * per event. Each static cache is filled from the shared data when a lookup finds it empty, and
 * OnClearStaticCache empties all three. IsTiered goes from a store id to its gacha box, then to
 * the box's items, to find their event. The instance methods describe one row's price, which is
 * the required item when item_required_id is set and otherwise crowns or cups.
 */
using System.Collections.Generic;
using DB;
using UnityEngine;

[System.Serializable]
public class GSTieredGachaItems : GSStaticData<GSTieredGachaItems>
{
	public string event_id;
	public string gacha_id;
	public int quantity;
	public int item_required_id;
	public int item_required_qty;
	public int coin_cost;
	public int crown_cost;
	public string object_image;
	public string spine_animation;
	public string sequence_box;

	static Dictionary<string, List<GSTieredGachaItems>> s_ByEventId = new Dictionary<string,List<GSTieredGachaItems>>();
	static Dictionary<string, List<GSTieredGachaItems>> s_ByBoxId = new Dictionary<string,List<GSTieredGachaItems>>();
	static Dictionary<string, int> s_ByQuantity = new Dictionary<string,int>();

	#region Public functions

	public static List<GSTieredGachaItems> ByEventId(string eventId)
	{
		if(data != null)
		{
			if(s_ByEventId.Count <= 0)
			{
				foreach (GSTieredGachaItems thisData in data.Values)
				{
					if(s_ByEventId.ContainsKey(thisData.event_id))
					{
						// Within each list, rows keep the enumeration order of data, and callers
						// receive this same cached list instance.
						s_ByEventId[thisData.event_id].Add(thisData);
					}
					else
					{
						s_ByEventId.Add(thisData.event_id, new List<GSTieredGachaItems>());
						s_ByEventId[thisData.event_id].Add(thisData);
					}
				}
			}

			if(    s_ByEventId.ContainsKey(eventId) )
			{
				return s_ByEventId[eventId];
			}
			else
			{
				Debug.LogError("eventID " + eventId + " was not found!");
			}
		}

		return null;
	}

	public static List<GSTieredGachaItems> ByBoxId(string boxId)
	{
		if(data != null)
		{
			if(s_ByBoxId.Count <= 0)
			{
				foreach (GSTieredGachaItems thisData in data.Values)
				{
					if(s_ByBoxId.ContainsKey(thisData.gacha_id))
					{
						s_ByBoxId[thisData.gacha_id].Add(thisData);
					}
					else
					{
						s_ByBoxId.Add(thisData.gacha_id, new List<GSTieredGachaItems>());
						s_ByBoxId[thisData.gacha_id].Add(thisData);
					}
				}
			}
			
			if(s_ByBoxId.ContainsKey(boxId))
			{
				return s_ByBoxId[boxId];
			}
		}
		
		return null;
	}

	public static string IsTiered(int storeID)
	{
		string eventID = null;

		// Returns null when the store id is not a gacha box or the box has no tiered items;
		// otherwise it returns the event id of the first item in the box's list.
		if(GSGachaBox.IsGachaBox(storeID))
		{
			GSGachaBox box = GSGachaBox.ByStoreItemID(storeID);
			List<GSTieredGachaItems> items = GSTieredGachaItems.ByBoxId(box.id);
			
			if(items != null && items.Count > 0)
			{
				eventID = items[0].event_id;
			}
		}

		return eventID;
	}
	
	public static int ByQuantity(string eventId)
	{
		if(data != null)
		{
			if(s_ByQuantity.Count <= 0)
			{
				foreach (GSTieredGachaItems thisData in data.Values)
				{
					// Quantities are added across every row of an event, so two rows with
					// quantities 3 and 5 give 8.
					if(s_ByQuantity.ContainsKey(thisData.event_id))
					{
						s_ByQuantity[thisData.event_id] += thisData.quantity;
					}
					else
					{
						s_ByQuantity.Add(thisData.event_id, thisData.quantity);
					}
				}
			}
			
			if(    s_ByQuantity.ContainsKey(eventId) )
			{
				return s_ByQuantity[eventId];
			}
			else
			{
				Debug.LogError("eventID " + eventId + " was not found!");
			}
		}
		
		// Zero is returned both for an unknown event and when data is null.
		return 0;
	}

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache ();

		s_ByBoxId.Clear();
		s_ByEventId.Clear();
		s_ByQuantity.Clear();
	}

	public string GetIcon()
	{
		// With no required item, the currency is Crown when crown_cost is positive and Cup
		// otherwise, the same choice that SetTooltip and GetOwnedAmount make.
		return item_required_id > 0 ? ItemDB.GetItem(item_required_id).img :
			ItemDB.CurrencySpritePath(crown_cost > 0 ? LocalUser.CurrencyEnum.Crown : LocalUser.CurrencyEnum.Cup, false);
	}

	public void SetTooltip(TooltipButton tt)
	{
		if(item_required_id > 0)
		{
			tt.GenerateFromItem(ItemDB.GetItem(item_required_id));
		}
		else
		{
			tt.GenerateFromCurrency((int)(crown_cost > 0 ? LocalUser.CurrencyEnum.Crown : LocalUser.CurrencyEnum.Cup));
		}
	}

	public int GetOwnedAmount()
	{
		if(item_required_id > 0)
		{
			// An item the user does not hold falls through to the final return of 0.
			if(BlitzHelper.currentUser.items.ContainsKey(item_required_id))
			{
				return BlitzHelper.currentUser.items[item_required_id];
			}
		}
		else
		{
			return (int)CurrencyManager.getCurrency(crown_cost > 0 ? LocalUser.CurrencyEnum.Crown : LocalUser.CurrencyEnum.Cup);
		}
		
		return 0;
	}

	public int GetAmountRequired()
	{
		// Checks item quantity, then crowns, then coins, so item_required_qty 0, crown_cost 50 and
		// coin_cost 100 give 50.
		if(item_required_qty > 0)
		{
			return item_required_qty;
		}
		else if(crown_cost > 0)
		{
			return crown_cost;
		}
		else if(coin_cost > 0)
		{
			return coin_cost;
		}

		return 0;
	}
		
	#endregion
}
