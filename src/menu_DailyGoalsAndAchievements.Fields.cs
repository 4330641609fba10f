using UnityEngine;
using UnityEngine.UI;

// The goals and achievements menu: its header, the two tabs with their buttons, images and the
// parents of the active and inactive tab, the close buttons, and whether the tutorial goal is being
// collected.
public partial class menu_DailyGoalsAndAchievements
{
    public static bool s_CollectingTutorialGoal;

    [SerializeField]
    private Text m_HeaderText;
    [SerializeField]
    private submenu_DailyGoals m_DailyGoalsMenu;
    [SerializeField]
    private submenu_Achievements m_AchievementsMenu;
    [SerializeField]
    private Button m_DailyGoalsTabButton;
    [SerializeField]
    private Button m_AchievementsTabButton;
    [SerializeField]
    private Transform m_ActiveTabParent;
    [SerializeField]
    private Transform m_InactiveTabParent;
    [SerializeField]
    private Button[] m_CloseButtons;

    private Image m_DailyGoalsTabImage;
    private Image m_AchievementsTabImage;
}
