/*
 * Holds story definitions for battles and the village map, loaded from a bundled asset, and picks
 * which one to show. Each query calls Init when the list is null, and Reset clears the list.
 * Stories match on battle ID, group and spawnOn, which takes the storyType values, and most
 * queries also require ValidateKeys. While the intro tutorial runs, stories queued in
 * IntroTutorialManager are checked first. DoTutorialStoryIfNotDone shows the story tied to a
 * battle's win key unless the user already holds that key.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace DB
{

	public class StoryDB 
	{
		[Serializable]
		public class BattleStory
		{
			public int ID;
			public int battleID;
			public int group;
			public int spawnOn;

			public int showKey;
			public int hideKey; // hide after this key

			public BattleStoryEntry[] storyEntry;

			//constructor
			public BattleStory(int ID, int battleID, int group, int spawnOn, int showKey, int hideKey, BattleStoryEntry[] storyEntry)
			{
				this.ID = ID;
				this.battleID = battleID;
				this.group = group;
				this.storyEntry = storyEntry;
				this.spawnOn = spawnOn;


				this.showKey = showKey;
				this.hideKey = hideKey;

			}

			/// <summary>
			/// With no current user this is true. Otherwise showKey must be owned or be 0, and
			/// hideKey must not be owned; hideKey has no zero exception. Example: showKey 0 and
			/// hideKey 12 show the story until the user gets key 12.
			/// </summary>
			public bool ValidateKeys()
			{
				//editor hack
				if (BlitzHelper.currentUser == null)
					return true;


				return (BlitzHelper.currentUser.keys.ContainsKey(showKey) || showKey == 0) && !BlitzHelper.currentUser.keys.ContainsKey(hideKey);
			}
		}

		[Serializable]
		public class BattleStoryEntry
		{
			public enum PopupOrientation 
			{	
				BottomLeft,
				BottomRight,
				UpperLeft,
				UpperRight,
				Center,
				CenterPopup,
			}
			
			public int		group;
			public int		avatarID;
			public int		darkBGEnabled;
			public int		order;
			public int		orientation = -1;
			public string	txt;
			public string	bgID;
			public PopupOrientation popupOrientation;
			public string 	floatingImage;
			public string 	focusObject;
			public float 	focusScale = 1f;
		}

		private static List<BattleStory> s_BattleStorys;

		public StoryDB() { }

		public static void Reset () 
		{
			s_BattleStorys = null;
		}

		public static void InitFromEditor () 
		{
		}

		public static void Init() 
		{
			TextAsset mdbAsset = DBFileHelper.TestLoadFromAB("StoryDB");
			var seria = new ObjectSerializer<List<BattleStory>>();
			s_BattleStorys = seria.GetSerializedObjectFromTextAsset(mdbAsset);
		}

		private static void InitFromJSON() 
		{
		}

		/// <summary>
		/// Returns every village world map story, without key or entry checks.
		/// </summary>
		public static List<BattleStory> GetAllCutscenes()
		{
			if (s_BattleStorys == null)
				Init();

			List<BattleStory> cutscenes = new List<BattleStory>();
			foreach (StoryDB.BattleStory story in s_BattleStorys)
			{
				if (story.spawnOn == (int)storyType.villageWorldMap)
				{
					cutscenes.Add(story);
				}
			}
			return cutscenes;
		}

		/// <summary>
		/// Filled lazily by ByID. Reset does not clear it, so entries already cached keep the
		/// objects they were first given.
		/// </summary>
		private static Dictionary<int, BattleStory> byID = new Dictionary<int, BattleStory>();

		public static BattleStory ByID( int storyId )
		{
			if (s_BattleStorys == null)
				Init();

			// if the db is initialized
			if (s_BattleStorys != null)
			{
				// check if entries were ever cached.
				if (byID == null || byID.Count < s_BattleStorys.Count)
				{
					// add all entries
					foreach (BattleStory story in s_BattleStorys)
					{
						if (!byID.ContainsKey( story.ID ))
							byID.Add(story.ID, story);
					}
				}

				// try to get the entry.
				if (byID.ContainsKey(storyId))
				{
					return byID[storyId];
				}
				// log error
				else
				{
					// A miss is logged as an error and null is returned.
					Debug.LogError("Story with ID " + storyId + " was not found!");
				}
			}

			return null;
		}

		public enum storyType
		{
			battleBefore = 0,
			battleAfter = 1,
			villageWorldMap = 2,
		}

		/// <summary>
		/// Returns the first story in list order for that type whose keys are valid and whose
		/// entries are not null; null when there is no current user.
		/// </summary>
		public static BattleStory CheckForVillageStory(storyType st)
		{
			if (s_BattleStorys == null)
				Init();


			foreach (BattleStory b in s_BattleStorys)
			{
				if (BlitzHelper.currentUser != null && b.spawnOn == (int)st && b.ValidateKeys() && b.storyEntry!=null)
				{
					//we found the item, return it.
					return b;
				}
			}

			//nothing found
			return null;
		}

		/// <summary>
		/// beforeAfter is compared to spawnOn, so 0 and 1 match battleBefore and battleAfter.
		/// Queued tutorial stories match without the key check.
		/// </summary>
		public static bool BattleWaveHasPreCutscene(int battleID, int group, int beforeAfter)
		{
			if (s_BattleStorys == null)
				Init();

			// first check the queued items if this is a tutorial
			if (IntroTutorialManager.isTutorial)
			{
				foreach (BattleStory b in IntroTutorialManager.queuedBattleStories)
				{
					if( b.battleID == battleID && b.group == group && b.spawnOn == beforeAfter && b.storyEntry != null )
					{
						return true;
					}
				}
			}

			foreach (BattleStory b in s_BattleStorys)
			{
				if (b.battleID == battleID && b.group == group && b.spawnOn == beforeAfter && b.storyEntry != null && b.ValidateKeys())
				{
					return true;
				}
			}

			return false;
		}

		//returns story for battle
		public static BattleStory GetStoryEntry(int battleID, int group, int beforeAfter)
		{
			if (s_BattleStorys == null)
				Init();

			// first check the queued items if this is a tutorial
			if (IntroTutorialManager.isTutorial)
			{
				BattleStory queuedItemFound = null;

				// The queued match does not require storyEntry to be non-null, unlike
				// BattleWaveHasPreCutscene.
				foreach (BattleStory b in IntroTutorialManager.queuedBattleStories)
				{
					if( b.battleID == battleID && b.group == group && b.spawnOn == beforeAfter )
					{
						queuedItemFound = b;
						break;
					}
				}
				
				if( queuedItemFound != null )
				{
					// A queued story is removed once returned, so it is handed out only one time.
					IntroTutorialManager.queuedBattleStories.Remove( queuedItemFound );
					return queuedItemFound;
				}
			}


			// Like BattleWaveHasPreCutscene, this applies the key checks and the storyEntry null
			// check, so it returns the same story that the check method reports.
			foreach (BattleStory b in s_BattleStorys)
			{
				if (b.battleID == battleID && b.group == group && b.spawnOn == beforeAfter && b.storyEntry != null && b.ValidateKeys())
				{
					return b;
				}
			}

			return null;
		}

		/// <summary>
		/// Matches on story ID and spawnOn only; group is ignored and no key or entry checks apply.
		/// </summary>
		public static BattleStory GetEventStoryEntry(int storyID, int group, int beforeAfter)
		{
			if (s_BattleStorys == null)
				Init();

			foreach (BattleStory b in s_BattleStorys)
			{
				if (b.ID == storyID && b.spawnOn == beforeAfter)
				{
					return b;
				}
			}

			return null;
		}

		// returns true if the tutorial has run, false if not 
		public static bool DoTutorialStoryIfNotDone( string name, Action onComplete = null )
		{
			// On each false path onComplete is called at once; on the true path it is handed to
			// the story popup instead.
			if (s_BattleStorys == null)
				Init();

			BattleDB.BattleDBItem battle = BattleDB.GetBattleByName(name);

			if (battle == null)
			{
				if( onComplete != null ) onComplete();
				return false;
			}

			int storyKey = battle.winKey;

			// do the player have this key? if so - tutorial wave i already complete
			if( BlitzHelper.currentUser.keys.ContainsKey(storyKey) )
			{
				if( onComplete != null ) onComplete();
				return false;
			}

			BattleStory myStory = null;
			// The first story whose hideKey is the battle's win key is chosen, so it stops
			// validating once that battle is won.
			foreach (BattleStory b in s_BattleStorys)
			{	// find stuyentry that hides on the key
				if (b.hideKey == storyKey)
				{
					myStory = b;
					break;
				}
			}

			// didn't find anything, exit
			if (myStory == null)
			{
				if( onComplete != null ) onComplete();
				return false;
			}

			// show a dialog box 
			DB.StoryDB.BattleStory door4Story = myStory;
			
			PopupManager.Instance().NewStoryPopup( door4Story, () => { if( onComplete != null ) onComplete(); }, true );
			
			return true;
		}
	}
}
