/*
 * Carries no behaviour, only state for MapHeroPanel. Unity assigns the serialized and public
 * fields from the scene or prefab. Other classes can also set the public fields directly. The
 * private fields keep touch, drag, selection and item state between calls made by the other parts
 * of the partial class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of MapHeroPanel that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class MapHeroPanel
{
	private bool _isLocked;

	/// <summary>
	/// Unity fills private [SerializeField] fields from the scene or prefab, and renaming one drops
	/// the value stored there.
	/// </summary>
	[SerializeField]
	private GameObject awayOnQuest;

	private ServerObjects.UserSideQuest currentUserSideQuest;

	[SerializeField]
	private Image heroImage;

	private bool hoveringOver;

	/// <summary>
	/// Public fields are also serialized by Unity and open to other classes, so their names belong
	/// to both the prefab data and the class's outside interface.
	/// </summary>
	public GameObject m_BonusText;

	public GameObject m_BorrowButton;

	private Character m_Character;

	public string m_CharacterID;

	public SimpleCharacterPortrait m_CharacterPortrait;

	public int m_ClassID;

	/// <summary>
	/// Click, drag and hold take plain no-argument actions, while the unit callbacks below take a
	/// Character and an int.
	/// </summary>
	private UnityEngine.Events.UnityAction m_ClickAction;

	private Rect m_CurrentRect;

	private MapHeroPanelData m_Data;

	private UnityEngine.Events.UnityAction m_DragAction;

	private bool m_Dragging;

	[SerializeField]
	private SpriteSwapper m_Gradient;

	public Text m_HeroPower;

	[SerializeField]
	private RankStars m_HeroRank;

	private UnityEngine.Events.UnityAction m_HoldAction;

	private bool m_InTouch;

	public int m_Index;

	[SerializeField]
	private Core.UI.ButtonBehaviour m_InfoButton;

	/// <summary>
	/// Being serialized, any value stored in the prefab becomes its starting value. It is a Vector2
	/// here, while Menu_EventRaidHeroPicker keeps its own initial touch position as a Vector3.
	/// </summary>
	[SerializeField]
	private Vector2 m_InitialTouchPosition;

	private bool m_IsSelected;

	[SerializeField]
	private GameObject m_ItemArea;

	private int m_ItemCount;

	[SerializeField]
	private Text m_ItemCountText;

	/// <summary>
	/// Unlike the other hold callbacks, this one receives only an int.
	/// </summary>
	private Action<int> m_ItemHoldAction;

	private int m_ItemID;

	[SerializeField]
	private Text m_ItemMultiplierText;

	private string m_ItemStringID;

	[SerializeField]
	private Text m_Level;

	public GameObject m_LevelText;

	public SpriteSwapper m_MaxLevel;

	public GameObject m_PetContainer;

	public SpriteSwapper m_PetImage;

	[SerializeField]
	private subMenu_HeroPicker m_Picker;

	public float m_Power;

	[SerializeField]
	private Image m_PowerIcon;

	[SerializeField]
	private Text m_RarityText;

	[SerializeField]
	private Text m_RequiredText;

	public GameObject m_Selected;

	private System.Action<Character, int> m_UnitDragAction;

	private System.Action<Character, int> m_UnitHoldAction;

	public int m_UnitID;

	private System.Action<Character, int> m_UnitSelectedAction;

	private CharacterRestriction m_restriction;

	[SerializeField]
	private GameObject powerArea;

	public DB.SideQuestDB.SideQuestRequirements requirement;

	private bool stopUpdate;

	[SerializeField]
	private Text timerText;
}
