using Tweening;
using UnityEngine;
using UnityEngine.UI;

// The daily goals tab: the empty list note, the timer to the next goals, the rules button's pop,
// the key goal widget and the top gradients of the list with and without it.
public partial class submenu_DailyGoals
{
    [SerializeField]
    private GameObject m_EmptyListObject;
    [SerializeField]
    private GameObject m_NewQuestTimerContainer;
    [SerializeField]
    private Text m_NewQuestTimerText;
    [SerializeField]
    private ScaleTween m_RulesButtonTween;
    [SerializeField]
    private listItem_DailyQuest m_KeyGoal;
    [SerializeField]
    private UIScrollRectEdges m_ScrollRectEdges;
    [SerializeField]
    private GameObject m_KeyGoalGradient;
    [SerializeField]
    private GameObject m_NormalScrollGradient;

    private int? m_NextUpdateTimestamp;
}
