using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UnityEngine;

/// <summary>
/// The intro tutorial's story: the StoryDB story shown at each intro checkpoint, in checkpoint
/// order (entry 0 comes before the first checkpoint). It is played through the game's story popup.
/// </summary>
[Serializable]
public class IntroStory
{
	public List<int> storyIDs = new List<int>();

	/// <summary>
	/// Plays the stories from the saved checkpoint on, one after another, each once its popup has
	/// closed. A story that is missing, has no entries or whose keys say it was already seen is
	/// passed over. Ends early when the owner object is destroyed.
	/// </summary>
	public IEnumerator LoadStory(Transform owner, int savedProgress)
	{
		for (int i = Mathf.Max(savedProgress, 0); i < storyIDs.Count; i++)
		{
			if (owner == null)
			{
				yield break;
			}
			StoryDB.BattleStory story = StoryDB.ByID(storyIDs[i]);
			if (story == null || story.storyEntry == null || !story.ValidateKeys())
			{
				continue;
			}
			bool storyComplete = false;
			PopupManager.Instance().NewStoryPopup(story, () => { storyComplete = true; });
			while (!storyComplete)
			{
				yield return null;
			}
		}
	}
}
