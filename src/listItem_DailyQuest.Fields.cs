using System;
using UnityEngine;
using UnityEngine.UI;

// A goal in the list: its icon, title, description, progress and rewards, the Go and Collect
// buttons with their effects, the new goal banner, the goal shown with its data and button actions,
// the menu it sits in, and whether its collect is running.
public partial class listItem_DailyQuest
{
	public SpriteSwapper m_Icon;
	public Text m_TitleText;
	public Text m_DescriptionText;
	public Image m_ProgressBar;
	public Text m_ProgressBarText;
	public listItem_DailyQuestReward[] m_Rewards;
	public Button m_GoButton;
	public Button m_CollectButton;
	public GameObject m_CollectButtonContainer;
	public GameObject m_CollectButtonGlow;
	public UITutorialStateHandler m_CollectButtonTutorialStateHandler;
	public GameObject m_CollectStateFX;
	public GameObject m_CollectAnim;
	public GameObject m_NewNotifyBanner;
	public GameObject m_NewQuestAnim;

	private ActiveQuest m_ActiveQuest;
	private DB.QuestDB.QuestDaily m_QuestData;
	private Action<DB.QuestDB.QuestDaily> m_OnGoButtonClicked;
	private Action<ActiveQuest, RectTransform> m_OnCollectButtonClicked;
	private submenu_DailyGoalsBase m_ParentMenu;
	private bool m_IsCollecting;
}
