using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The goal list (scroll view, scroll box and list item prefab), the goals shown with the key goal
// taken out of the list, what the Go buttons open, and whether a collect is running.
public abstract partial class submenu_DailyGoalsBase
{
    [SerializeField]
    protected ScrollRect m_ScrollView;
    [SerializeField]
    protected ScrollBox2 m_ScrollBox;
    [SerializeField]
    protected GameObject m_ListItemPrefab;

    protected List<ActiveQuest> m_ActiveQuests;
    protected ActiveQuest m_KeyQuest;
    protected DailyGoalGoButtonHandler m_GoButtonHandler;
    protected bool m_IsCollecting;
}
