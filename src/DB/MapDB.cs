/*
 * Holds map definitions keyed by integer ID, loaded from a serialized text asset named after the
 * class. Every getter loads the table on first use, and Reset drops it so the next getter reloads
 * it.
 */
using System;
using System.Collections.Generic;

using DG.Tweening;

using UnityEngine;

namespace DB
{
	public class MapDB
	{
		private static Dictionary<int, MapItem> s_Items = null;

		public static void Reset()
		{
			s_Items = null;
		}

		public static void initFromEditor()
		{
		}

		public static void init()
		{
			TextAsset mapData = DBFileHelper.TestLoadFromAB(nameof(MapDB));
			ObjectSerializer<Dictionary<int, MapItem>> objectSerializer = new ObjectSerializer<Dictionary<int, MapItem>>();
			s_Items = objectSerializer.GetSerializedObjectFromTextAsset(mapData);
		}

		private static void initFromJSON()
		{
		}

		public static MapItem getMap(int ID)
		{
			if (s_Items == null)
			{
				init();
			}

			// An unknown ID logs an error and returns null rather than throwing.
			if (!s_Items.ContainsKey(ID))
			{
				UnityEngine.Debug.LogError(Core.Str.Build("MapDB.getMap: No map exists with the id ", ID.ToString(), "."));

				return null;
			}

			return s_Items[ID];
		}

		public static MapItem getMap(string name)
		{
			if (s_Items == null)
			{
				init();
			}

			// This is a linear scan with an exact, case-sensitive name match. The first match
			// wins, and a missing name returns null without logging.
			foreach (MapItem item in s_Items.Values)
			{
				if (item.name == name)
				{
					return item;
				}
			}

			return null;
		}

		public static Dictionary<int, MapItem> getAllMaps()
		{
			if (s_Items == null)
			{
				init();
			}

			// This returns the cached dictionary itself, so any change a caller makes alters what
			// every later getter sees.
			return s_Items;
		}

		[Serializable]
		public class MapItem
		{
			public int ID;
			public string name;
			public string assetName;
			public string weatherSkillID;
			public int weatherDuration;
			public string ruleTooltipID;

			public MapItem(int ID, string name, string assetName, string weatherSkillID, string ruleTooltipID, int weatherDuration)
			{
				this.ID = ID;
				this.name = name;
				this.assetName = assetName;
				this.weatherSkillID = weatherSkillID;
				this.weatherDuration = weatherDuration;
				this.ruleTooltipID = ruleTooltipID;
			}

			public bool HasRuleToShow()
			{
				return GSTooltip.CanTooltipBeShown(ruleTooltipID);
			}
		}
		
	}
}
