/*
 * Drives a two-tab menu that shows daily goals and achievements from QuestManager, each in its own
 * sub-menu. Awake wires the tab and close buttons, and Setup or SetupForTutorial then fills the
 * sub-menus and opens the daily goals tab. Switching tabs moves the tab buttons between the active
 * and inactive parents, recolors them, marks that category's quests seen and hides the village
 * daily rewards hero window. Tab switches and closing are ignored while either sub-menu reports it
 * is collecting.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;


public partial class menu_DailyGoalsAndAchievements : GameMenu, IGameMenu
{
    public menu_DailyGoalsAndAchievements()
    {
    }

    /// <summary>
    /// Read from GSProperties under the "tutorial goal id" key on every access; nothing here caches
    /// it.
    /// </summary>
    public static int TutorialGoalID
    {
        get
        {
            return GSProperties.ByIdAsInt("tutorial goal id");
        }
    }
    void Awake()
    {
        m_DailyGoalsTabButton.onClick.AddListener(OnDailyGoalsTabButtonClicked);
        m_AchievementsTabButton.onClick.AddListener(OnAchievementsTabButtonClicked);

        // Cached so the tab methods can tint the first Image in each tab button's hierarchy white
        // for the selected tab and grey for the other.
        m_DailyGoalsTabImage = m_DailyGoalsTabButton.GetComponentInChildren<Image>();
        m_AchievementsTabImage = m_AchievementsTabButton.GetComponentInChildren<Image>();

        foreach (var closeButton in m_CloseButtons)
        {
            // Null entries in m_CloseButtons are skipped here.
            if (closeButton != null)
            {
                closeButton.onClick.AddListener(OnCloseButtonClicked);
            }
        }
    }

    public override void OnMenuClose()
    {
        base.OnMenuClose();
        // Marks quests seen with no category, unlike the per-tab calls that pass DailyGoal or
        // Achievement.
        QuestManager.Instance.MarkQuestsSeen();
    }
    public void Setup()
    {
        // During the intro tutorial nothing is filled or activated, and SetupForTutorial is the
        // path used instead.
        if (IntroTutorialManager.isTutorial)
        {
            return;
        }
        ActiveQuest[] varDailyQuests = QuestManager.Instance.GetVisibleQuests().ToArray();
        ActiveQuest[] varAchievements = QuestManager.Instance.GetVisibleAchievements().ToArray();

        this.m_DailyGoalsMenu.Setup(varDailyQuests);
        this.m_AchievementsMenu.Setup(varAchievements);

        ActivateDailyGoalsTab();
    }

    public void SetupForTutorial()
    {
        // A static flag, so its value outlives this menu instance; this class sets it but never
        // clears it.
        s_CollectingTutorialGoal = true;

        // Disabling every tab and close button keeps the player on the daily goals tab, and the
        // achievements sub-menu is never filled on this path.
        m_DailyGoalsTabButton.interactable = false;
        m_AchievementsTabButton.interactable = false;

        foreach(Button button in m_CloseButtons)
        {
            button.interactable = false;
        }

        ActivateDailyGoalsTab();

        {
            ActiveQuest[] varDailyQuests = QuestManager.Instance.GetVisibleQuests().ToArray();
            this.m_DailyGoalsMenu.Setup(varDailyQuests);
        }
    }

    private void ActivateDailyGoalsTab()
    {
        m_HeaderText.text = LocUtil.Localize("TXT_UI_DailyGoals_Title");

        m_DailyGoalsMenu.Activate();
        m_AchievementsMenu.Deactivate();

        // The tab buttons' parents, together with the colors below, mark which tab is selected.
        m_DailyGoalsTabButton.transform.SetParent(m_ActiveTabParent.transform);
        m_AchievementsTabButton.transform.SetParent(m_InactiveTabParent.transform);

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

        m_DailyGoalsTabButton.transform.SetParent(m_InactiveTabParent.transform);
        m_AchievementsTabButton.transform.SetParent(m_ActiveTabParent.transform);

        m_DailyGoalsTabImage.color = Color.grey;
        m_AchievementsTabImage.color = Color.white;

        QuestManager.Instance.MarkQuestsSeen(AlertManager.AlertCategory.Achievement);
        VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
    }

    private void OnDailyGoalsTabButtonClicked()
    {
        // The click is ignored while the achievements sub-menu is collecting, and the sound plays
        // only when the switch goes ahead.
        if (!m_AchievementsMenu.IsCollecting())
        {
            AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
            this.ActivateDailyGoalsTab();
        }
    }

    private void OnAchievementsTabButtonClicked()
    {
        if (!m_DailyGoalsMenu.IsCollecting())
        {
            AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
            this.ActivateAchievementsTab();
        }
    }

    private void OnCloseButtonClicked()
    {
        // The menu closes only when neither sub-menu is collecting.
        if (!m_DailyGoalsMenu.IsCollecting() && !m_AchievementsMenu.IsCollecting())
        {
            this.CloseMenu();
        }
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }

    protected override void OnDisable()
    {
        // The null check lets this run even when no VillageManager instance exists.
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
        }
    }
}
