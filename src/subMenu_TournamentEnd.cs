/*
 * Shows the end-of-tournament screen: Setup fills league art, trophy count, the player's rank and
 * a leaderboard from the response's ended brawl, then reports the placement to quests. The collect
 * button disables itself and plays the chest despawn, and PlayRewardSequence opens the reward
 * screen with the stored response. Closing deactivates the object, and OnDisable then runs the
 * onClose callback once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using DG.DemiEditor;
using DG.Tweening;
using Firebase.Messaging;
using PicoJSON;
using ServerObjects;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class subMenu_TournamentEnd : SubMenu, IGameMenu
{

	public subMenu_TournamentEnd() : base()
	{
	}

	/// <summary>
	/// With a null response or ended brawl the callback fires at once and nothing is shown;
	/// otherwise the response is kept for StartRewardSequence.
	/// </summary>
	public void Setup(ServerObj_Response resp, Action onClose = null)
	{

		if (resp == null || resp.endedBrawl == null)
		{
			onClose?.Invoke();
			return;
		}
		collectRewardsButton.interactable = true;
		this.onClose = onClose;
		response = resp;

		DB.PvpDB.Tournament tourney = null;
		List<DB.PvpDB.TournamentUser> tourneyUsers = null;
		DB.PvpDB.pvpTier tier = DB.PvpDB.GetPVPTier(resp.endedBrawl.tier);

		txtLeageName.text = tier.localizedName;

		DateTime newStart = new DateTime(0, DateTimeKind.Local);
		DateTime newEnd = new DateTime(0, DateTimeKind.Local);

		double startTime = Convert.ToDouble(resp.endedBrawl.start);
		double endTime = Convert.ToDouble(resp.endedBrawl.end);

		TimeSpan startSpan = TimeSpan.FromSeconds(startTime);
		TimeSpan endSpan = TimeSpan.FromSeconds(endTime);

		newStart = newStart.Add(startSpan);
		newEnd = newEnd.Add(endSpan);

		base.gameObject.SetActive(true);
		leagueHeader.SetSprite(DB.PvpDB.GetLeagueAccountBanner(resp.endedBrawl.tier));
		rankImage.SetSprite(DB.PvpDB.GetLeagueAccountIcon(resp.endedBrawl.tier));
		// "N0" gives group separators and no decimals, e.g. 12345 becomes "12,345" under an
		// English culture.
		trophyCountText.text = BlitzHelper.currentUser.pvpTrophies.ToString("N0");

		RewardSequenceScreen.Skintype skin = RewardSequenceScreen.GetSkinForPvpTier(response.endedBrawl.tier);
		chestIdleAnimationSequence.SetSpineSkin(0, skin.ToString());
		chestIdleAnimationSequence.Play();

		int userID = 0;
		scrollBox.Clear();
		List<LeaderboardUserDataEnd> listToClone = new List<LeaderboardUserDataEnd>(resp.endedBrawl.users.Count);
		// Reset so a user missing from the list leaves index 0, which shows rank 1 and scrolls to
		// the top.
		playerIndex = 0;
		for (int i = 0; i < resp.endedBrawl.users.Count; i++)
		{

			int rank = 0;
			if (tourney != null && tourneyUsers != null)
			{
				for (int j = 0; j < tourneyUsers.Count; j++)
				{
					if (tourneyUsers[j].ID == resp.endedBrawl.users[i].userID)
					{
						rank = j + 1;
						break;
					}
				}
			}
			if (BlitzHelper.currentUser.ID == resp.endedBrawl.users[i].userID)
			{
				userID = BlitzHelper.currentUser.ID;
			}


			LeaderboardUserDataEnd leaderboardEntry = new LeaderboardUserDataEnd();
			leaderboardEntry.user = resp.endedBrawl.users[i];
			leaderboardEntry.tier = resp.endedBrawl.tier;
			// The index is the server's list position, so entry order follows the response.
			leaderboardEntry.index = i;
			if (resp.endedBrawl.users[i].userID == BlitzHelper.currentUser.ID)
			{
				playerIndex = i;
			}
			listToClone.Add(leaderboardEntry);


		}

		// playerIndex is zero-based: index 4 displays "5".
		rankNumberText.text = (playerIndex + 1).ToString();

		// Quests receive the zero-based index, not the displayed rank.
		QuestManager.Instance.BrawlEnded(playerIndex);

		scrollBox.AddItems(listToClone, leaderboardUserPrefab);
		scrollBox.ScrollToIndex(playerIndex);


	}

	public void ButtonCollectRewards()
	{
		collectRewardsButton.interactable = false;
		// Disabling first stops a second tap from replaying the despawn.
		chestDespawnAnimationSequence.Play();
	}

	public void PlayRewardSequence()
	{
		// StartRewardSequence runs as the callback once the reward screen is available.
		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, StartRewardSequence);
	}

	void StartRewardSequence(RewardSequenceScreen rewardSequenceScreen)
	{
		//close the load
		LoadingManager.Instance.HideSmallLoad();

		RewardSequenceScreen.Skintype skin = RewardSequenceScreen.GetSkinForPvpTier(response.endedBrawl.tier);
		// ButtonClose is handed on so the reward screen's finish hides this menu, which in turn
		// fires onClose through OnDisable.
		rewardSequenceScreen.Setup(response, skin, ButtonClose);
	}

	public void ButtonClose()
	{

		base.gameObject.SetActive(false);
	}

	public override void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);

		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// The callback is cleared after running so a later disable does not repeat it.
		if (onClose != null)
		{
			onClose();
			onClose = null;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

	}

	/// <summary>
	/// Arrays are copied into lists, extended and written back; a null array counts as empty.
	/// Category 10 adds a currency amount and type looked up by item ID, and any other category
	/// adds the item ID with quantity 1.
	/// </summary>
	private void AddItemToFakeResponse(GSItem item, ServerObj_Response response)
	{
		switch (item.category)
		{
			case 10: //orbs
				if (response.curAdded == null)
				{
					response.curAdded = new currAddedObj[0];
				}
				List<currAddedObj> currAddedOrb = new List<currAddedObj>(response.curAdded);
				currAddedObj toAddOrb = new currAddedObj(DB.ItemDB.CurrencyAmount(item.ID), DB.ItemDB.CurrencyType(item.ID));
				currAddedOrb.Add(toAddOrb);
				response.curAdded = currAddedOrb.ToArray();
				break;
			default:
				if (response.itemsAdded == null)
				{
					response.itemsAdded = new itemsAddedObj[0];
				}
				List<itemsAddedObj> items = new List<itemsAddedObj>(response.itemsAdded);
				itemsAddedObj postToAdd = new itemsAddedObj(item.ID, 1);
				items.Add(postToAdd);
				response.itemsAdded = items.ToArray();
				break;
		}
	}
}
