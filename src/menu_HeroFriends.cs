/*
 * Lists the other owned heroes with whom a given hero has any friendship progress, ranked by
 * friendship level, and shows that hero's friendship skill. Setup first resets the list and skill
 * widgets, then builds one prefab item per qualifying unit. Closing tells the hero collections
 * menu that this submenu has closed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class menu_HeroFriends : GameMenu
{
	public void Setup(Character c)
	{
		// Resetting everything first means a repeat Setup call for a hero without a friendship
		// skill shows no leftover entries or skill from the previous hero.
		this.friendList.Clear();
		this.m_SkillImg.gameObject.SetActive(false);
		this.m_TxtFriendSkillName.text = string.Empty;
		this.m_TxtFriendSkillDesc.text = string.Empty;
		List<listItem_HeroFriend> friendItems = new List<listItem_HeroFriend>();
		foreach (int unitID in BlitzHelper.currentUser.units.Keys)
		{
			if (BlitzHelper.currentUser.units[unitID].classID != c.classID)
			{
				int friendshipLevel = BlitzHelper.currentUser.GetFriendshipLevel(c.classID, BlitzHelper.currentUser.units[unitID].classID);
				if (friendshipLevel >= 0)
				{
					float friendshipPctToNext = BlitzHelper.currentUser.GetFriendshipPctToNext(c.classID, BlitzHelper.currentUser.units[unitID].classID);
					// A pair at level 0 is listed only once it has some progress toward level 1,
					// so heroes never befriended stay hidden.
					if (friendshipLevel >= 1 || friendshipPctToNext > 0f)
					{
						GameObject itemObject = Object.Instantiate<GameObject>(this.m_ListItemPrefab);
						listItem_HeroFriend friendItem = itemObject.GetComponent<listItem_HeroFriend>();
						// The item gets a fresh display Unit built from the friend's classID only,
						// with fixed placeholder stats.
						friendItem.Setup(new Unit(0, BlitzHelper.currentUser.units[unitID].classID, 1, 0, 1, "temp", new Dictionary<int, int>(), null), friendshipLevel, friendshipPctToNext);
						friendItems.Add(friendItem);
					}
				}
			}
		}
		if (friendItems.Count > 0)
		{
			// OrderBy is stable, so friends with equal levels keep the order of the units
			// dictionary's keys.
			friendItems = (from a in friendItems
			orderby a.FriendLvl descending
			select a).ToList<listItem_HeroFriend>();
			foreach (listItem_HeroFriend friendItem in friendItems)
			{
				this.friendList.AddItem(friendItem.GetComponent<RectTransform>());
			}
		}
		Skill friendshipSkill = c.friendshipSkill;
		if (friendshipSkill != null)
		{
			this.m_TxtFriendSkillName.text = friendshipSkill.localizedDisplayName.ToUpper();
			this.m_TxtFriendSkillDesc.text = friendshipSkill.localizedDescription;
			this.m_SkillImg.gameObject.SetActive(true);
			this.m_SkillImg.SetSprite(friendshipSkill.img, false);
		}
		DB.StoryDB.DoTutorialStoryIfNotDone("Hero Friends", null);
	}

	public override void OnMenuClose()
	{
		menu_HeroCollections menuBase = VillageManager.TryGetMenu<menu_HeroCollections>();
		menuBase.SubmenuClosed();
	}
}
