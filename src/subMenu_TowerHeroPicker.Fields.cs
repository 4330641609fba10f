/*
 * Backs the tower hero picker: a scroll box of hero panels, draggable tile, edge gradients, power
 * and floor texts and a rewards list set in the Inspector. Runtime state covers the floor,
 * selected unit ids and count, drag and touch state, a borrowing slot, an affinity filter and
 * predicate, restrictions and back and fight callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of subMenu_TowerHeroPicker that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class subMenu_TowerHeroPicker
{
	/// <summary>
	/// These static readonly values are shared by all instances and cannot be reassigned after
	/// initialisation.
	/// </summary>
	private static readonly string CANTFIGHTTOOLTIP;

	private static readonly int INVALID_ID;

	private static readonly int MAX_SELECTABLE_UNITS;

	private static readonly int MAX_UNITS;

	private static readonly int MIN_UNITS;

	private static readonly string REMEMBER_SELECTED_TOWER_UNIT_KEY;

	private string m_AffinityFilter;

	private int m_BorrowingSlotIndex;

	private bool m_CanFight;

	[SerializeField]
	private SimpleCharacterPortrait m_DraggableUnitTile;

	private bool m_Dragging;

	private int m_DraggingUnitIndex;

	[SerializeField]
	private Text m_EnemyPowerText;

	/// <summary>
	/// A predicate over ScrollBox2DataSource items that returns true or false for each.
	/// </summary>
	private Func<ScrollBox2DataSource,bool> m_Filter;

	[SerializeField]
	private GameObject m_FliterButtonsParent;

	private GSTowerFloor m_Floor;

	[SerializeField]
	private Text m_FloorText;

	private List<MapHeroPanelData> m_HeroPanelData;

	private bool m_InTouch;

	private bool m_Init;

	[SerializeField]
	private Vector3 m_InitialTouchPosition;

	/// <summary>
	/// A bool per entry, kept apart from m_SelectedUnits.
	/// </summary>
	private bool[] m_IsPersistentSelection;

	[SerializeField]
	private Image m_LeftEdgeGradient;

	[SerializeField]
	private MapHeroPanel[] m_PlayerUnits;

	[SerializeField]
	private Text m_PowerText;

	[SerializeField]
	private RectTransform m_RewardsList;

	[SerializeField]
	private listItem_PvpMainHorizontalReward m_RewardsPrefab;

	[SerializeField]
	private Image m_RightEdgeGradient;

	[SerializeField]
	private ScrollBox2 m_ScrollBox;

	private int m_SelectedUnitCount;

	/// <summary>
	/// Ids held as ints, with m_SelectedUnitCount kept as a separate field.
	/// </summary>
	private int[] m_SelectedUnits;

	[SerializeField]
	private Button m_StartGameButton;

	private int m_TouchedWindowIndex;

	[SerializeField]
	private GameObject m_UnitPanelPrefab;

	/// <summary>
	/// Private callbacks, so only this class can set or call them.
	/// </summary>
	private System.Action m_backPressed;

	private System.Action m_fightPressed;

	private List<CharacterRestriction> m_restrictions;
}
