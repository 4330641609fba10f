/*
 * Copies static character event rows into per-schedule event objects and works out a hero's
 * displayed state from schedule phases. Each row carries three configured states (pre, main,
 * post), and the current phase of a schedule picks one of them. CharacterState tries four sources
 * in order: the event's own schedule when it has no linking id, then a parent schedule found by
 * linking id, then whether the hero can be won from a gacha box in a store event current at that
 * time, and finally the post state. Lookups by class id, by linking id and for gacha heroes are
 * cached in static fields. Seen flags are kept in player prefs, one key per event id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class CharacterEvent : GSCharacterEvent, ISchedulable
{
	public GSSchedule schedule
	{
		get;
		set;
	}
	public static CharacterEvent currentEvent
	{
		get
		{
			return GSSchedule.GetPhase<CharacterEvent>(ScheduleState.MainPhase);
		}
	}

	/// <summary>
	/// The JSON round trip builds a new CharacterEvent from the shared static row, so setting
	/// schedule on it leaves the cached row untouched. The schedule must be assigned before
	/// CurrentState is read, because that getter reads schedule.state.
	/// </summary>
	public static CharacterEvent FromStatic(string id, GSSchedule schedule)
	{
		GSCharacterEvent baseCopy = ByID(id);
		string baseString = JsonConvert.SerializeObject(baseCopy);
		CharacterEvent tier = JsonConvert.DeserializeObject<CharacterEvent>(baseString);
		tier.schedule = schedule;

		// The New alert fires only for New or LimitedTime states whose id has not been marked with
		// PlayerHasSeenStatus.
		if (tier.CurrentState == HeroState.New || tier.CurrentState == HeroState.LimitedTime)
		{
			if (!HasPlayerSeenThisStatus(baseCopy.id))
			{
				AlertManager.Notify(SubMenu_NewHeroes.s_STATICNOTIFICATIONINT, AlertManager.AlertType.New, AlertManager.AlertCategory.Hero);
			}
		}
		
		return tier;
	}




	//----   Phase Daily Things



	public bool SeenToday
	{
		get 			
		{
			int lastTime = BlitzPlayerPrefs.GetInt("CharacterEventSeen" + this.id, 0);
			long currTime = DBTimeHelper.GetCurrentDBTimestamp();
			// This is a rolling window, not a calendar day. For example, marked at 1000 and now
			// 87399, the difference is 86399, so the result is true; at 87400 it is false. The
			// default of 0 makes an event that was never marked read as unseen once the timestamp
			// reaches 86400.
			return currTime - lastTime < 86400;	// 1 day
		}
	}
	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt("CharacterEventSeen" + this.id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}	



	//--- UI Things
	public void BadgeClicked()
	{

	}
	/// <summary>
	/// Character events never show a badge.
	/// </summary>
	public bool BadgeVisible()
	{
		return false;
	}
	public void UpdateNotifications()
	{
	}
	public void CreatePhaseMessage()
	{
	}


	/// <summary>
	/// Future is handled like PrePhase, and Ended like PostPhase. Any other schedule state leaves
	/// the result at Locked.
	/// </summary>
	public HeroState CurrentState
	{
		get 
		{
			HeroState charState = HeroState.Locked;
			switch ( schedule.state )
			{
			case ScheduleState.Future:			// pretending it's prestate for now
			case ScheduleState.PrePhase:
				charState = this.m_PreState; break;
			case ScheduleState.MainPhase:
				charState = this.m_MainState; break;
			case ScheduleState.PostPhase:
			case ScheduleState.Ended:
				charState = this.m_PostState; break;
			}
			return charState;
		}
	}


	/// <summary>
	/// These explicit interface members forward to the members of the same name on the base event.
	/// </summary>
	string ISchedulable.Title { get { return this.Title; } }
	string ISchedulable.Desc {	get { return this.Desc; } }
	string ISchedulable.ActionButtonImage { get { return this.ActionButtonImage; } }
	string ISchedulable.InfoTooltipID { get { return this.InfoTooltipID; } }
	string ISchedulable.RulesTitleText { get { return this.RulesTitleText; } }
	string ISchedulable.RulesTooltipHeaderText { get { return this.RulesTooltipHeaderText; } }
	string ISchedulable.RulesTooltipInfoText { get { return this.RulesTooltipInfoText; } }
}

[Serializable]
public class GSCharacterEvent : GSEvent<GSCharacterEvent>
{
	[JsonIgnore]
	private static string s_StaticID = "GSCharacterStatus_PlayerPrefs_Status_ID_";

	/// <summary>
	/// Class ids of heroes found in the gacha boxes of store events. Null means the list has not
	/// been built yet.
	/// </summary>
	private static List<int>						s_GachaHeros;
	/// <summary>
	/// Index of event rows by the class id of their character, rebuilt by ByClassId.
	/// </summary>
	private static Dictionary<int, GSCharacterEvent>	s_ByClassId = new Dictionary<int, GSCharacterEvent>();
	/// <summary>
	/// The data dictionary the class-id index was built from, compared by reference to detect a
	/// reload.
	/// </summary>
	private static object							s_IndexedData;

	/// <summary>
	/// Maps a linking id to its schedule. Only successful lookups are stored, so a linking id with
	/// no match is queried again on every call.
	/// </summary>
	private static Dictionary<string, GSSchedule>		s_ParentEvents = new Dictionary<string, GSSchedule>();

	[JsonProperty("linkingId")]			string m_LinkingID = string.Empty;
	[JsonProperty("characterID")]		string m_CharacterID = string.Empty;

	/// <summary>
	/// These defaults apply when a row leaves out the field. HeroStateConverter reads the values as
	/// enum names.
	/// </summary>
	[JsonProperty("preState"), JsonConverter( typeof( HeroStateConverter ) )]	public HeroState m_PreState = HeroState.ComingSoon;
	[JsonProperty("mainState"), JsonConverter( typeof( HeroStateConverter ) )]	public HeroState m_MainState = HeroState.LimitedTime;
	[JsonProperty("postState"), JsonConverter( typeof( HeroStateConverter ) )]	public HeroState m_PostState = HeroState.Locked;
	
	
	[JsonIgnore]	public string CharacterID				{ get	{ return m_CharacterID; } }
	/// <summary>
	/// Returns 0 when the character id matches no character.
	/// </summary>
	[JsonIgnore]	public int ClassID				
	{ 
		get	
		{ 
			GSCharacter sd = GSCharacter.ByID(m_CharacterID);
			if (sd != null)
			{
				return sd.classID;
			}
			else
			{
				return 0;
			}
		}
	}



	/// <summary>
	/// The cache is built from all rows on first call and again after the data is reloaded; when
	/// two rows share a class id, the first one found wins. Rows whose character id finds no character are left out.
	/// </summary>
	public static GSCharacterEvent ByClassId(int charactedId)
	{
		if (data != null)
		{
			// A new data reference means the rows were reloaded, so the old index is dropped.
			if (!ReferenceEquals(s_IndexedData, data))
			{
				s_ByClassId.Clear();
				s_IndexedData = data;
			}
			// If no row maps to a character, the index stays empty and is rescanned on every call.
			if (s_ByClassId.Count <= 0)
			{
				foreach (GSCharacterEvent v in data.Values)
				{
					GSCharacter sd = GSCharacter.ByID(v.m_CharacterID);
					if (sd != null)
					{
						if (!s_ByClassId.ContainsKey(sd.classID))
						{
							s_ByClassId.Add(sd.classID, v);
						}
					}
				}
			}

			if (s_ByClassId.ContainsKey(charactedId))
			{
				return s_ByClassId[charactedId];
			}
		}

		return null;
	}


	
	/// <summary>
	/// Returns None only when no event row maps to the class id. Otherwise the final fallback
	/// guarantees one of the row's configured states.
	/// </summary>
	public static HeroState CharacterState(int id)
	{
		GSCharacterEvent gsEvent = GSCharacterEvent.ByClassId(id);
		HeroState state = HeroState.None;
		if (gsEvent != null)
		{
			if (string.IsNullOrEmpty(gsEvent.m_LinkingID))									// if we don't have an linkingID, our character event will drive
			{
				CharacterEvent e = GSSchedule.GetSchedulableByItem<CharacterEvent>(gsEvent.id);
				if (e != null)
				{
					state = e.CurrentState;
				}
			}
			if (state == HeroState.None)													// if our state is none at this point
			{
				if (!s_ParentEvents.ContainsKey(gsEvent.m_LinkingID))						// first check the cache for a schedule that matches our linkingID
				{
					List<ISchedulable> parents = GSSchedule.ByLinkID(gsEvent.m_LinkingID);	// if we didn't have it in the cache, query all the ISchedulables
					for (int i=0;i < parents.Count; ++i)
					{
						if (Core.Str.Equals(parents[i].schedule.id, gsEvent.m_LinkingID))	// find if a schedule matches our linkingID in the array
						{
							// Only the first schedule whose id equals the linking id is cached.
							s_ParentEvents.Add(gsEvent.m_LinkingID, parents[i].schedule);	// add to the cache so we don't have to find this again
							break;
						}
					}
				}

				if (s_ParentEvents.ContainsKey(gsEvent.m_LinkingID))
				{
					GSSchedule schedule = s_ParentEvents[gsEvent.m_LinkingID];
					switch (schedule.state)
					{
						case ScheduleState.Future:			// pretending it's pre state for now
						case ScheduleState.PrePhase:
							state = gsEvent.m_PreState;
							break;
						case ScheduleState.MainPhase:
							state = gsEvent.m_MainState;
							break;
						case ScheduleState.PostPhase:
						case ScheduleState.Ended:
							state = gsEvent.m_PostState;
							break;
					}
				}
			}

			if (state == HeroState.None)													// if we still don't have a state
			{
				// The featured-hero list is built once, from the store events current at that
				// moment, and then kept until OnClearStaticCache.
				if (s_GachaHeros == null)
				{
					s_GachaHeros = new List<int>();

					List<StoreEvent> storeEvents = GSStoreEvent.GetSchedulablesForCurrentDate();
					List<GSGachaBox> gachaBoxes = new List<GSGachaBox>(storeEvents.Count);
					for (int i=0;i < storeEvents.Count; ++i)
					{
						for (int j=0;j < storeEvents[i].items.Count; ++j)
						{
							if (GSGachaBox.IsGachaBox(storeEvents[i].items[j].storeItemID))
							{
								GSGachaBox gachaBox = GSGachaBox.ByStoreItemID(storeEvents[i].items[j].storeItemID);

								// This is an insertion sort by tabSortOrder. An equal value goes
								// after the existing entries: with orders [1,3], a new 3 lands at
								// the end, and a new 2 gives [1,2,3].
								int k = 0;
								for (;k < gachaBoxes.Count; ++k)
								{
									if (gachaBox.tabSortOrder < gachaBoxes[k].tabSortOrder)
									{
										break;
									}
								}
								gachaBoxes.Insert(k, gachaBox);
							}
						}
					}

					for (int i=0;i < gachaBoxes.Count; ++i)
					{
						List<GSGachaList> gslist = GSGachaList.ByGachaBoxID(gachaBoxes[i].id);
						for (int j=0;j < gslist.Count; ++j)
						{
							List<DB.CraftingDB.QuantityChanceItem> flattenedItems = DB.CraftingDB.FlattenItemQC(gslist[j].ItemID);

							GSItem item = DB.ItemDB.GetItem(gslist[j].ItemID);

							int quantity = 1;
							// An entry that flattens to exactly one item is judged by that item
							// instead of the entry's own item.
							if (flattenedItems.Count == 1)
							{
								item = flattenedItems[0].item;
								quantity = flattenedItems[0].minQuantity;
							}

							// Only items of category 3 are examined. The first attribute's val1 is
							// looked up as a class id.
							if (item.category == 3)
							{
								List<GSItemAttributes> itemAttributes = DB.ItemDB.GetItemAttributes(item.ID);
								GSCharacter gsCharacter = (itemAttributes.Count > 0) ? GSCharacter.ByClassID(itemAttributes[0].val1) : null;
								if (gsCharacter != null)
								{
									if (!s_GachaHeros.Contains(gsCharacter.classID))
									{
										s_GachaHeros.Add(gsCharacter.classID);
									}
								}
							}
						}
					}
				}

				// A hero found in a current gacha box takes the main state.
				if (s_GachaHeros.Contains(gsEvent.ClassID))
				{
					state = gsEvent.m_MainState;
				}
			}

			if (state == HeroState.None)													// if we still don't have a state
			{
				state = gsEvent.m_PostState;
			}
		}
		return state;
	}

	/// <summary>
	/// Any nonzero value stored under the prefixed key counts as seen.
	/// </summary>
	public static bool HasPlayerSeenThisStatus(string id)
	{
		if (PlayerPrefs.GetInt(s_StaticID + id, 0) != 0)
		{
			return true;
		}
		return false;
	}

	public static void PlayerHasSeenStatus(string id)
	{
		PlayerPrefs.SetInt(s_StaticID + id, 1);
	}

	/// <summary>
	/// s_ByClassId is not cleared here. ByClassId resets it itself when the data reference changes.
	/// </summary>
	protected override void OnClearStaticCache()
	{
		s_GachaHeros = null;
		s_ParentEvents.Clear();
	}
}


/// <summary>
/// Reads and writes HeroState as its enum name instead of a number.
/// </summary>
public class HeroStateConverter : JsonConverter
{
	public override bool CanConvert( Type objectType )
	{
		return ( objectType == typeof( HeroState ) );
	}
	public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
	{
		try
		{
			// A null reader value throws inside the try and ends up as Invalid. Enum.Parse is
			// case-sensitive here and also accepts numeric strings.
			return (HeroState)Enum.Parse( typeof( HeroState ), reader.Value.ToString() );
		}
		catch
		{
			Debug.LogWarningFormat( "Unable to convert HeroState {0} while deserializing GSCharacterEvent", reader.Value );
			return HeroState.Invalid;
		}
	}
	public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
	{
		try
		{
			HeroState state = (HeroState)value;
			writer.WriteValue( state.ToString() );
		}
		catch
		{
			// An empty string read back through ReadJson fails to parse and becomes Invalid.
			writer.WriteValue( string.Empty );
		}
	}
}
