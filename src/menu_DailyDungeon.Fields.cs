/*
 * Backs the daily dungeon screen with Inspector-set buttons, texts, images, a scroll view and a
 * hero picker, plus runtime lists of dungeon buttons, floors and floor rewards. Three dungeon
 * fields are kept apart: the current one, the selected one, and one with collectable rewards.
 * Floor and battle indices, the selected floor and battle, and a float timer complete the runtime
 * state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_DailyDungeon that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_DailyDungeon
{
	/// <summary>
	/// Static, so every instance of the menu shares it; readonly, so only an initializer or static
	/// constructor can assign it.
	/// </summary>
	private static readonly string CURRENT_DAILY_DUNGEON_PREFKEY;

	[SerializeField]
	private GameObject[] AffinityImages;

	[SerializeField]
	private GameObject m_ActiveDungeonImage;

	/// <summary>
	/// Built at runtime; its element type matches the serialized m_SourceDungeonButton, as m_Floors
	/// matches m_SourceDungeonFloor.
	/// </summary>
	private List<listItem_DailyDungeonButton> m_Buttons;

	[SerializeField]
	private Button m_CollectRewardsButton;

	[SerializeField]
	private UIMatchRectTransform m_CollectRewardsIcon;

	/// <summary>
	/// Plain flag, not serialized, so it is not saved with the prefab.
	/// </summary>
	private bool m_CollectingRewards;

	[SerializeField]
	private SpriteSwapper m_CostImage;

	[SerializeField]
	private Text m_CostText;

	/// <summary>
	/// Battle and floor positions are held as ints beside m_SelectedBattle and m_SelectedFloor.
	/// </summary>
	private int m_CurrentBattleIndex;

	private GSDailyDungeon m_CurrentDungeon;

	private int m_CurrentFloorIndex;

	private GSDailyDungeon m_DungeonWithCollectableRewards;

	[SerializeField]
	private Image m_FloorImage;

	[SerializeField]
	private TooltipButton m_FloorInfoButton;

	[SerializeField]
	private Text m_FloorNameText;

	private List<listItem_PvpMainHorizontalReward> m_FloorRewards;

	[SerializeField]
	private Transform m_FloorRewardsParent;

	private List<listItem_DailyDungeonFloor> m_Floors;

	[SerializeField]
	private ScrollRect m_FloorsScrollRect;

	[SerializeField]
	private Button m_GoButton;

	/// <summary>
	/// Two fields of one type: m_HeroPicker and m_HeroPickerPrefab are both set in the Inspector.
	/// </summary>
	[SerializeField]
	private subMenu_HeroPicker m_HeroPicker;

	[SerializeField]
	private subMenu_HeroPicker m_HeroPickerPrefab;

	[SerializeField]
	private Button m_InactiveButton;

	[SerializeField]
	private GameObject m_InactivePopup;

	[SerializeField]
	private Text m_InactiveText;

	[SerializeField]
	private Button m_InfoButton;

	[SerializeField]
	private RectTransform m_MainLayer;

	[SerializeField]
	private TooltipButton m_OutOfTicketsButton;

	[SerializeField]
	private GameObject m_PvpRewardListItemPrefab;

	private bool m_SeenInactivePopup;

	private GSDailyDungeonBattle m_SelectedBattle;

	private GSDailyDungeon m_SelectedDungeon;

	/// <summary>
	/// Stored as its own bool rather than worked out from m_SelectedDungeon and m_CurrentDungeon
	/// when read.
	/// </summary>
	private bool m_SelectedDungeonIsCurrent;

	private GSDailyDungeonFloor m_SelectedFloor;

	[SerializeField]
	private listItem_DailyDungeonButton m_SourceDungeonButton;

	[SerializeField]
	private listItem_DailyDungeonFloor m_SourceDungeonFloor;

	private float m_Timer;

	[SerializeField]
	private Text m_TimerLabel;

	[SerializeField]
	private Text m_TimerText;
}
