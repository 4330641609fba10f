using UnityEngine;
using UnityEngine.UI;

// The daily rewards menu: the weekly (first time) and monthly (standard) panels with their reward
// lists and hero window spots, the list item prefab and scroll view, the reset timer and rules
// button, and the progress shown with the first day that can be claimed.
public partial class menu_DailyRewards
{
	public GameObject panelFirstTime;
	public GameObject panelStandard;
	public ScrollBox rewardListFirstTime;
	public ScrollBox rewardListStandard;
	public RectTransform heroWindowFirstTime;
	public RectTransform heroWindowStandard;
	public GameObject m_ListItemPrefab;
	public ScrollRect m_RewardScrollRect;
	public Text m_ResetTimeText;
	public GameObject m_RulesButton;

	private ScrollBox rewardList;
	private ServerObjects.DailyRewardProgress m_DailyRewardProgress;
	private listItem_DailyRewards m_CurrentClaimableReward;
	private int firstClaimableDay;
	private bool isWeekly;
	private bool isCloseable;
	private bool refreshing;
	private float endTime;
}
