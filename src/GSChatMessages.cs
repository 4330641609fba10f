/*
 * Looks up chat message display rows by chat type and optionally by id. A two-level index (type,
 * then id) is built from all rows on the first call while data is loaded. It is cleared along with
 * the static cache.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using DB;

[Serializable]
public class GSChatMessages : GSStaticData<GSChatMessages>
{
	public ChatType type;

	public string bodyLoc;
	public string headerLoc;
	public string subLoc;

	public string tickerLoc;
	public bool inTicker;

	public string headerColor;
	public string insideColor;

	public string outlineColor;
	public string gradientColor;

	public bool rank;
	public string image;

	public bool collapse;
	public bool maxCollapsed;
	public bool alert;
	public int priority;

	public string prefab;

	public VillageManager.MenuType buttonPopup;

	private static Dictionary<ChatType, Dictionary<string, GSChatMessages>> s_ByChatTypeId = new Dictionary<ChatType, Dictionary<string, GSChatMessages>>();

	public static GSChatMessages ByChatTypeId(ChatType chatType, string id = null)
	{
		if(data != null)
		{
			// Add throws if two rows of the same type share an id.
			if(s_ByChatTypeId.Count <= 0)
			{
				foreach(GSChatMessages v in data.Values)
				{
					if(s_ByChatTypeId.ContainsKey(v.type))
					{
						s_ByChatTypeId[v.type].Add(v.id, v);
					}
					else
					{
						s_ByChatTypeId.Add(v.type, new Dictionary<string, GSChatMessages>());
						s_ByChatTypeId[v.type].Add(v.id, v);
					}
				}
			}

			if(s_ByChatTypeId.ContainsKey(chatType))
			{
				// With no id, the result is the first entry that enumeration yields for that type.
				// Dictionary does not guarantee that order.
				if(string.IsNullOrEmpty(id))
				{
					foreach(GSChatMessages g in s_ByChatTypeId[chatType].Values)
					{
						return g;
					}
				}
				else if(s_ByChatTypeId[chatType].ContainsKey(id))
				{
					return s_ByChatTypeId[chatType][id];
				}
			}

			// Logged both for an unknown type and for an id missing under a known type. Nothing is
			// logged when data is null.
			Debug.LogError("chat type " + chatType + " was not found!");
		}
		return null;
	}

	protected override void OnClearStaticCache()
	{
		s_ByChatTypeId.Clear();
	}
}
