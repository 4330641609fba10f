/*
 * Loads story avatar records from a bundled text asset and looks them up by ID. Init deserializes
 * the list and fills each localizedDisplayName from displayName; GetStoryAvatar calls Init when
 * the list is null, and Reset clears the list so the next lookup reloads it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace DB
{
	public class StoryAvatarDB
	{

		[Serializable]
		public class StoryAvatarObj
		{
			public int ID;
			public string resourceName;
			public string displayName;
			public string localizedDisplayName;
			public float offset;
		}

		public StoryAvatarDB() { }


		private static List<StoryAvatarObj> s_StoryAvatars = null;

		public static void Reset()
		{
			s_StoryAvatars = null;
		}

		public static void InitFromEditor()
		{
		}

		public static void Init()
		{
			TextAsset mdbAsset = DBFileHelper.TestLoadFromAB("StoryAvatarDB");

			var seria = new ObjectSerializer<List<StoryAvatarObj>>();
			s_StoryAvatars = seria.GetSerializedObjectFromTextAsset(mdbAsset);

			foreach (var avatar in s_StoryAvatars)
			{
				avatar.localizedDisplayName = LocUtil.Localize( avatar.displayName );
			}
		}

		private static void InitFromJSON()
		{
		}

		public static StoryAvatarObj GetStoryAvatar(int ID)
		{
			if (s_StoryAvatars == null)
				Init();


			// Linear search; the first avatar with the ID wins, or null when none matches.
			foreach (StoryAvatarObj a in s_StoryAvatars)
			{
				if (a.ID == ID)
				{
					return a;
				}
			}

			return null;
		}

	}

}
