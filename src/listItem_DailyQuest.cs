/*
 * Displays one daily goal or achievement row: title, description, progress bar, reward icons, and
 * go or collect buttons. Setup from list data stores the button callbacks, and for the tutorial
 * goal it may first force progress and restart the game. It then sets the row up from the active
 * quest. That inner Setup resets the collect state, builds the static text, progress, buttons and
 * rewards, and tags the row for notifications. A static collected event, subscribed only while the
 * row is enabled, refreshes the tutorial goal when other quests are collected. Tapping collect
 * plays the collect effect once and then passes the quest to the list's callback.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Core;

public partial class listItem_DailyQuest : MonoBehaviour, ScrollBox2ListItem<DailyQuestData>
{
	private	void	Awake()
	{
		m_GoButton.onClick.AddListener(OnGoButtonClicked);
		m_CollectButton.onClick.AddListener(OnCollectButtonClicked);
	}

	private	void	Update()
	{
		// The new-quest animation starts only once its banner is visible in the hierarchy, and
		// Setup turns it off again.
		if (m_NewNotifyBanner.activeInHierarchy && !m_NewQuestAnim.activeInHierarchy)
		{
			m_NewQuestAnim.SetActive(true);
		}
	}

	private	void	OnEnable()
	{
		// The subscription follows enable state, so hidden or pooled rows do not react to collect
		// events.
		QuestManager.onQuestCollected += OnQuestCollected;
	}

	private	void	OnDisable()
	{
		QuestManager.onQuestCollected -= OnQuestCollected;
	}

	public void	Setup(DailyQuestData questData)
	{
		if(menu_DailyGoalsAndAchievements.s_CollectingTutorialGoal)
		{
			if(questData.ActiveQuest().questID == menu_DailyGoalsAndAchievements.TutorialGoalID ||
			   questData.ActiveQuest().questID == 1) // If its a daily quest that is incomplete, something bad happened
			{
				// An incomplete goal here is reported with the user's id and key counts, its
				// progress is forced forward by one, and the game restarts. The Str calls build
				// the report text, which Finish returns.
				if(!questData.ActiveQuest().IsComplete()) // This should never happend, but if it does we need to know.
				{
					Core.Str.Add("User ", BlitzHelper.currentUser.ID.ToString(), " keys: { ");
					foreach (int key in BlitzHelper.currentUser.keys.Keys)
					{
						Core.Str.Add("{ ", key.ToString(), ", ", BlitzHelper.currentUser.keys[key].ToString()," }, ");
					}
					Core.Str.Add(" }");
					Singleton<AnalyticsManager>.Instance.DoError("listItem_DailyQuest.Setup: Trying to setup the tutorial goal but it is incomplete.", Core.Str.Finish());

					QuestManager.Instance.TutorialProgressActiveQuests(new Dictionary<ActiveQuest, int>()
					{{questData.ActiveQuest(),1}});

					StartSceneManager.RestartGame();
				}
				// Marks the collect button as the tutorial target for this row.
				m_CollectButtonTutorialStateHandler.SetUIType(UITutorialType.Village_ButtonCollectTutorialGoal);
			}
		}

		m_OnGoButtonClicked = questData.OnGoButtonClicked;
		m_OnCollectButtonClicked = questData.OnCollectButtonClicked;
		Setup(questData.ActiveQuest());
	}

	public	void	Setup(ActiveQuest activeQuest)
	{
		m_ActiveQuest = activeQuest;
		m_QuestData = m_ActiveQuest.GetQuestData();
		// Reset on every setup so a reused row can start a new collect sequence.
		m_IsCollecting = false;

		if(menu_DailyGoalsAndAchievements.s_CollectingTutorialGoal)
		{
			// During the tutorial goal collect, the button only works when its tutorial handler is
			// enabled.
			m_CollectButton.interactable = UITutorialStateHandler.IsEnabled(m_CollectButtonTutorialStateHandler);
		}
		else
		{
			m_CollectButton.interactable = true;
		}
		m_NewQuestAnim.SetActive(false);
		m_ParentMenu = GetComponentInParent<submenu_DailyGoalsBase>();
		m_CollectAnim.gameObject.SetActive(false);

		// Setup all the static and dynamic quest information
		if (m_QuestData != null)
		{
			SetupStaticInfo();
			SetupProgressInfo();
			SetupButtons();
			SetupRewards();
		}
		else
		{
			LocUtil.AssignText(m_TitleText, ScriptLocalization.TXT_SCRIPTS_Quests_UnknownQuest);
			LocUtil.AssignText(m_DescriptionText, ScriptLocalization.TXT_SCRIPTS_Quests_QuestIDNotFound);
		}

		// Achievements and daily goals use separate alert categories, and a row with no quest data
		// falls back to the daily goal category.
		AlertManager.AlertCategory questCategory = m_QuestData != null && m_QuestData.isAchievement != 0 ?
			AlertManager.AlertCategory.Achievement : AlertManager.AlertCategory.DailyGoal;
		NotificationHandler.SetAssociatedCategory(gameObject, new[] { questCategory });
		NotificationHandler.SetAssociatedID(gameObject, m_ActiveQuest.ID);
	}

	public	ActiveQuest GetActiveQuest()
	{
		return m_ActiveQuest;
	}

	private void SetupStaticInfo()
	{
		m_TitleText.text = m_QuestData.localizedName.ToUpper();
		m_DescriptionText.text = m_QuestData.localizedDescription;

		if (!string.IsNullOrEmpty(m_QuestData.icon))
		{
			m_Icon.SetSprite(m_QuestData.icon);
		}
	}

	private void SetupProgressInfo()
	{
		// Progress is a 0 to 1 fraction of the goal count: progress 0.4 with num 5 gives "2/5" and
		// a 40% fill.
		int requiredProgress = Mathf.RoundToInt(m_ActiveQuest.progress * m_QuestData.num);
		m_ProgressBarText.text = string.Format("{0}/{1}", requiredProgress, m_QuestData.num);
		m_ProgressBar.fillAmount = m_ActiveQuest.progress;
	}

	private void SetupButtons()
	{
		bool isComplete = m_ActiveQuest.IsComplete();
		bool isTutorialGoal = m_ActiveQuest.GetQuestData().goalType == 14;

		// This goal is only completable in tutorial, it should not be clickable.
		m_GoButton.gameObject.SetActive(!isComplete && !isTutorialGoal);

		// Clearing listeners first stops them stacking when a row is set up again. It also drops
		// the one Awake added, which is why every branch adds its own.
		m_CollectButton.onClick.RemoveAllListeners();
		if (isComplete)
		{
			m_CollectButtonContainer.gameObject.SetActive(true);
			m_CollectButtonContainer.gameObject.SetDesaturated(false);
			m_CollectButtonGlow.SetActive(true);
			m_CollectButton.onClick.AddListener(OnCollectButtonClicked);
		}
		else if (isTutorialGoal)
		{
			m_CollectButtonContainer.gameObject.SetActive(true);
			m_CollectButtonContainer.gameObject.SetDesaturated(true);
			m_CollectButton.onClick.AddListener(CollectButtonTooltip);
			m_CollectButtonGlow.SetActive(false);
		}
		else
		{
			m_CollectButtonContainer.gameObject.SetDesaturated(false);
			// isComplete is false here, so the collect button is hidden for an ordinary incomplete
			// goal.
			m_CollectButtonContainer.gameObject.SetActive(isComplete);
			m_CollectButton.onClick.AddListener(OnCollectButtonClicked);
		}

	}

	private void CollectButtonTooltip()
	{
		Tooltip.Get().OpenTooltip("DailGoals_CantCollectTooltip");
	}

	private void SetupRewards()
	{
		List<GSItem> rewardItems = GetRewardItems();
		List<DB.CraftingDB.QuantityChanceItem> rewardsFlattened = GetFlattenedItems(rewardItems);

		for (int i = 0; i < m_Rewards.Length; ++i)
		{
			listItem_DailyQuestReward rewardIcon = m_Rewards[i];
			// rewardsFlattened.Count is the bound, since flattened entries are indexed; one item can
			// flatten into several entries or none.
			if (i < rewardsFlattened.Count)
			{
				ItemCategory rewardType = (ItemCategory)rewardsFlattened[i].item.category;
				if(rewardType != ItemCategory.Key) //Some daily quests reward free keys, but we shouldnt show them
				{
					rewardIcon.gameObject.SetActive(true);
					rewardIcon.Setup(rewardsFlattened[i]);
				}
				else
				{
					rewardIcon.gameObject.SetActive(false);
				}
			}
			else
			{
				rewardIcon.gameObject.SetActive(false);
			}
		}
	}

	private List<GSItem> GetRewardItems()
	{
		List<GSItem> foundItems = new List<GSItem>();

		// Ids with no item are logged and left out.
		foreach (int item in m_QuestData.rewardItemIDs)
		{
			GSItem foundItem = DB.ItemDB.GetItem(item);
			if (foundItem != null)
			{
				foundItems.Add(foundItem);
			}
			else
			{
				Debug.LogWarningFormat("Daily quest has null reward with ID: {0}", item);
			}
		}

		return foundItems;
	}

	private List<DB.CraftingDB.QuantityChanceItem> GetFlattenedItems(IEnumerable<GSItem> rewardItems)
	{
		List<DB.CraftingDB.QuantityChanceItem> returnList = new List<DB.CraftingDB.QuantityChanceItem>();

		foreach (GSItem item in rewardItems)
		{
			if (item != null)
			{
				List<DB.CraftingDB.QuantityChanceItem> flatItems = DB.CraftingDB.FlattenItemQC(item.ID);
				returnList.AddRange(flatItems);
			}

		}

		return returnList;
	}

	private void OnGoButtonClicked()
	{
		if (m_QuestData != null && m_OnGoButtonClicked != null)
		{
			m_OnGoButtonClicked(m_QuestData);
		}
		else
		{
			Debug.LogWarning("Attempting to go to a null quest");
		}
	}

	private void OnCollectButtonClicked()
	{
		if (m_ParentMenu == null)
		{
			m_ParentMenu = GetComponentInParent<submenu_DailyGoalsBase>();
		}

		// The sound and animation play only when neither this row nor the parent menu is already
		// collecting, but the collect callback below is called either way.
		if (!m_IsCollecting && !m_ParentMenu.IsCollecting())
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			CollectSequence();
		}

		// Collect quest data
		if (m_ActiveQuest != null && m_OnCollectButtonClicked != null)
		{
			m_OnCollectButtonClicked(m_ActiveQuest, transform as RectTransform);
		}
		else
		{
			Debug.LogWarning("Attempting to collect rewards for a null quest");
		}
	}

	private void OnQuestCollected(ActiveQuest activeQuest)
	{
		// The row ignores the event for its own quest and for missing data, so only other quests
		// being collected trigger a refresh.
		if (m_ActiveQuest == null || m_QuestData == null || activeQuest == null || activeQuest.ID == m_ActiveQuest.ID)
		{
			return;
		}

		if (m_QuestData.goalType == 14) //goaltype 14 is completing the tutorial
		{
			SetupProgressInfo();
			SetupButtons();
		}
	}

	private void CollectSequence()
	{
		// Stays set until the next Setup, so repeated taps do not restart the effect.
		m_IsCollecting = true;
		m_CollectButton.interactable = false;
		m_CollectButtonGlow.gameObject.SetActive(false);

		m_CollectStateFX.gameObject.SetActive(false);
		m_CollectAnim.gameObject.SetActive(true);

		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_quest_collect");
	}
}
