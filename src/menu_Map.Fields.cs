using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_Map that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_Map
{
	public static bool s_PlayingIslandUnlockSequence;

	public static int s_SelectedDifficulty;

	// The values that s_SelectedDifficulty takes (DB.BattleDB.BattleDifficulty).
	public enum DifficultyReturnCode
	{
		DIFFICULTY_HARD = (int)DB.BattleDB.BattleDifficulty.Hard
	}

	[SerializeField]
	private GameObject Background;

	[SerializeField]
	private Canvas canvas;

	private bool isReady;

	[SerializeField]
	private bool isTutorialScrolling;

	private bool m_CarouselIsMoving;

	public bool m_CarouselReady;

	[SerializeField]
	private Text m_ChapterText;

	[SerializeField]
	private menu_Map.DifficultyButton[] m_DifficultyButtons;

	[SerializeField]
	private Text m_FightButtonEventText;

	[SerializeField]
	private GameObject m_FightButtonFXEvent;

	[SerializeField]
	private subMenu_HeroPicker m_HeroPicker;

	[SerializeField]
	private subMenu_HeroPicker m_HeroPickerPrefab;

	[SerializeField]
	private GameObject m_LeftArrow;

	[SerializeField]
	private GameObject m_ListItemPrefab;

	public CarouselMenu m_LocationCarousel;

	[SerializeField]
	private Text m_LocationDescriptionText;

	[SerializeField]
	private Text m_LocationLevelText;

	[SerializeField]
	private Text m_LocationNameText;

	[SerializeField]
	private GameObject m_Map;

	[SerializeField]
	private MapMissionPicker m_MissionPicker;

	[SerializeField]
	private Button m_OpenHeroPickerButton;

	[SerializeField]
	private Image m_ProgressBar;

	[SerializeField]
	private Text m_ProgressText;

	public GameObject m_QuickButton;

	public GameObject m_QuickLoot;

	[SerializeField]
	private GameObject m_QuickToolTip;

	[SerializeField]
	private GameObject m_RightArrow;

	private int m_SelectedLocation;

	[SerializeField]
	private GameObject m_TutorialGlowMap;

	[SerializeField]
	private Text m_TxtStamCost2;

	[SerializeField]
	private CanvasScaler scaler;

	public partial class MapLocation
	{
		public partial class Mission
		{
			public int m_BattleID;

			public string m_MissionName;

			public string m_MissionDescription;
		}

		public partial class Difficulty
		{
			public Mission[] m_Missions;
		}

		public int m_ZoneID;

		public string m_LocationName;

		public string m_ChapterName;

		public string m_IslandPrefabName;

		public string m_LocationDescription;

		public string m_BGSprite;

		public int m_LevelRequirement;

		public Difficulty[] m_Difficulties;

		public int m_Index;

		public ListItem_MapLocation m_ListItem;
	}

	// A difficulty tab of the map: its button, the glow of the chosen one, the lock of one not yet
	// open, and the greying of a locked one.
	public class DifficultyButton : MonoBehaviour
	{
		public Button button;

		public GameObject glowImg;

		public GameObject lockImg;

		public UIDesaturater desaturator;
	}
}
