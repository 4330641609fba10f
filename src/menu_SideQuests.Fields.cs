using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_SideQuests that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_SideQuests
{
	public static submenu_sideQuestTeamSelect teamSelect;

	[SerializeField]
	private Transform QuestFrameSpawn;

	[SerializeField]
	private GameObject QuestListItemPrefab;

	[SerializeField]
	private Transform QuestListItemSpawn;

	public ScreenState currentState;

	private bool firstTimeLoad;

	private bool initialized;

	private UnityEngine.Events.UnityAction m_ConfirmCallback;

	[SerializeField]
	private GameObject m_ConfirmPopup;

	[SerializeField]
	private Text m_ConirmDesc;

	[SerializeField]
	private Text m_CostText;

	[SerializeField]
	private Button progressButton;

	[SerializeField]
	private GameObject progressGO;

	[SerializeField]
	private GameObject questFramePrefab;

	public List<SideQuestFrame> questFrames;

	[SerializeField]
	private Button questListButton;

	[SerializeField]
	private CanvasGroup questListCanvasGroup;

	[SerializeField]
	private GameObject questListGO;

	public List<SideQuestListItem> questListItems;

	[SerializeField]
	private Text questRefreshText;

	[SerializeField]
	private GameObject refreshGO;

	[SerializeField]
	private Button refreshQuestButton;

	private long refreshSecondsRemaining;

	[SerializeField]
	private GameObject refreshTimeGO;

	[SerializeField]
	private Text refreshTimeText;

	[SerializeField]
	private Image selectedProgressImage;

	[SerializeField]
	private Image selectedQuestListImage;

	public GameObject teamSelectGO;

	// The three screens of the side quest menu: the running quests, the list to pick a new one
	// from, and the team picked for one.
	public enum ScreenState
	{
		progress,
		questList,
		teamSelect,
	}
}
