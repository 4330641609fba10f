using System.Collections;
using System.Collections.Generic;
using SmartLocalization;
using TypeExtensions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Controller of the Achievements tab on the Daily Goals menu.
/// </summary>
public class submenu_Achievements : submenu_DailyGoalsBase
{
    //achievements do nothing on reward collected.
    protected override void OnRewardsCollected()
    { }

    /// <summary>
    /// The achievements tab needs no extra setup or refresh handling; only the visible quest list
    /// differs from the base.
    /// </summary>
    protected override void OnSetup()
    { }

    protected override void OnQuestsRefreshed()
    { }

    protected override void OnKeyQuestRefresh()
    { }

    protected override IEnumerable<ActiveQuest> GetVisibleQuests()
    {
        // Achievements replace the daily quest list supplied by the base class.
        return QuestManager.Instance.GetVisibleAchievements();
    }

}
