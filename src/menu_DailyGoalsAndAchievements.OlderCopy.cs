/*
 * Drives a two-tab menu of daily goals and achievements, each list held by its own sub-menu. Awake
 * wires the tab and close buttons. Setup fills both sub-menus from QuestManager and opens the
 * daily goals tab. SetupForTutorial instead locks every tab and close button and fills only the
 * daily goals list with the tutorial quest. Switching tabs swaps which sub-menu is active, moves
 * the tab buttons between the active and inactive parents, tints their images, and marks that
 * category's quests seen.
 */
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_DailyGoalsAndAchievements : GameMenu, IGameMenu
{
	private void Awake()
	{
		m_DailyGoalsTabButton.onClick.AddListener(OnDailyGoalsTabButtonClicked);
		m_AchievementsTabButton.onClick.AddListener(OnAchievementsTabButtonClicked);
		// The tab images are cached here so the activate methods can tint them without searching
		// the hierarchy again.
		m_DailyGoalsTabImage = m_DailyGoalsTabButton.GetComponentInChildren<Image>();
		m_AchievementsTabImage = m_AchievementsTabButton.GetComponentInChildren<Image>();
		Button[] closeButtons = m_CloseButtons;
		foreach (Button button in closeButtons)
		{
			// Null slots in the close-button array are skipped here.
			if (button != null)
			{
				button.onClick.AddListener(OnCloseButtonClicked);
			}
		}
	}

	public override void OnMenuClose()
	{
		base.OnMenuClose();
		// Runs after the base close logic, so quests are marked seen whenever the menu closes
		// through this override.
		QuestManager.Instance.MarkQuestsSeen(null);
	}

	public void Setup()
	{
		// While the intro tutorial runs, Setup leaves the lists untouched, and SetupForTutorial
		// supplies the content instead.
		if (IntroTutorialManager.isTutorial)
		{
			return;
		}
		ActiveQuest[] visibleQuests = QuestManager.Instance.GetVisibleQuests().ToArray(); 
		ActiveQuest[] visibleQuests2 = QuestManager.Instance.GetVisibleAchievements().ToArray(); 
		m_DailyGoalsMenu.Setup(visibleQuests);
		m_AchievementsMenu.Setup(visibleQuests2);
		ActivateDailyGoalsTab();
	}

	public void SetupForTutorial()
	{
		m_DailyGoalsTabButton.interactable = false;
		m_AchievementsTabButton.interactable = false;
		Button[] closeButtons = m_CloseButtons;
		foreach (Button button in closeButtons)
		{
			button.interactable = false;
		}

		ActivateDailyGoalsTab();
		// Only the user's active quests whose id equals this configured value are kept, so the
		// list holds that quest or is empty when none match.
		int tutorialQuestID = GSProperties.ByIdAsInt("tutorial goal id");
		ActiveQuest[] value = BlitzHelper.currentUser.activeQuests.Where((ActiveQuest match) => match.questID == tutorialQuestID).ToArray(); 
		m_DailyGoalsMenu.Setup(value);
	}

	private void ActivateDailyGoalsTab()
	{
		m_HeaderText.text = LocUtil.Localize("TXT_UI_DailyGoals_Title");
		m_DailyGoalsMenu.Activate();
		m_AchievementsMenu.Deactivate();
		// The selected tab is shown by moving its button under the active-tab parent and tinting
		// it white, while the other button goes under the inactive parent and turns grey.
		m_DailyGoalsTabButton.transform.SetParent(m_ActiveTabParent);
		m_AchievementsTabButton.transform.SetParent(m_InactiveTabParent);
		m_DailyGoalsTabImage.color = Color.white;
		m_AchievementsTabImage.color = Color.grey;
		QuestManager.Instance.MarkQuestsSeen(AlertManager.AlertCategory.DailyGoal);
		VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
	}

	private void ActivateAchievementsTab()
	{
		m_HeaderText.text = LocUtil.Localize("TXT_UI_Achievements_Title");
		m_DailyGoalsMenu.Deactivate();
		m_AchievementsMenu.Activate();
		m_DailyGoalsTabButton.transform.SetParent(m_InactiveTabParent);
		m_AchievementsTabButton.transform.SetParent(m_ActiveTabParent);
		m_DailyGoalsTabImage.color = Color.grey;
		m_AchievementsTabImage.color = Color.white;
		QuestManager.Instance.MarkQuestsSeen(AlertManager.AlertCategory.Achievement);
		VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
	}

	private void ActivateDailyRewardsTab()
	{
		// Unlike the other two headers, this one is localized with an upper-case term
		// modification.
		m_HeaderText.text = LocUtil.Localize("Data_GSTooltip_headerText_DailyRewards", Localize.TermModification.ToUpper);
		m_DailyGoalsMenu.Deactivate();
		m_AchievementsMenu.Deactivate();
		m_DailyGoalsTabButton.transform.SetParent(m_InactiveTabParent);
		m_AchievementsTabButton.transform.SetParent(m_InactiveTabParent);
		m_DailyGoalsTabImage.color = Color.grey;
		m_AchievementsTabImage.color = Color.grey;
	}

	private void OnDailyGoalsTabButtonClicked()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
		ActivateDailyGoalsTab();
	}

	private void OnAchievementsTabButtonClicked()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
		ActivateAchievementsTab();
	}

	private void OnDailyRewardTabButtonClicked()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
		ActivateDailyRewardsTab();
	}

	private void OnCloseButtonClicked()
	{
		CloseMenu();
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
		}
	}

	protected override void OnDisable()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
		}
	}
}
