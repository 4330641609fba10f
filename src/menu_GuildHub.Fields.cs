using UnityEngine;
using UnityEngine.UI;

// The guild hub's scene references and state: the browse, search and create/edit panels, the guild
// titan shown in the render view, and the flag, language and guild type picked so far.
public partial class menu_GuildHub
{
	public partial class PositionData
	{
		public int id;
		public Vector3 pos;
		public Vector3 rot;
		public float size;
	}

	public partial class PropertySelect
	{
		public string affinity;
		public GameObject selectImage;
	}

	// The language list (VillageManager.languages) runs from 0 to this index.
	private static int GUILDLANGUAGEMAX
	{
		get { return VillageManager.Instance.languages.Count - 1; }
	}

	// The highest account level that the level table holds: the most that a guild can ask for.
	private static int GUILDPLAYERLEVELMAX
	{
		get
		{
			int level = 1;
			while (DB.AccountLevelDB.GetAccountLevelData(level + 1) != null)
			{
				level++;
			}
			return level;
		}
	}

	public PositionData[] titanValues;
	public PositionData[] cameraValues;

	public Text bannerText;
	public GameObject blackBackground;
	public GameObject tabSearch;
	public GameObject tabCreate;
	public GameObject buttonBrowse;
	public GameObject buttonSwitch;

	public GameObject searchGuildGO;
	public Mask searchGuildMask;
	public InputField searchFieldInput;
	public Button m_SearchButton;
	public UIDesaturater m_SearchDesat;
	public GameObject guildListItemPrefab;
	public Transform guildListTransform;

	public GameObject createGuildGO;
	public Mask createGuildMask;
	public InputField guildNameInput;
	public InputField guildDescriptionInput;
	public Text guildTypeText;
	public Text minPlayerLevelText;
	public Text languageText;
	public SpriteSwapper guildFlag;
	public GameObject pickAFlagGO;
	public GameObject pickALanguageGO;
	public GameObject guildFlagItemPrefab;
	public Transform guildFlagTransform;
	public GameObject guildLanguageItemPrefab;
	public Transform guildLanguageTransform;
	public GameObject costButton;
	public GameObject editButton;
	public Text editButtonText;
	public TooltipButton tooltipCreate;
	public TooltipButton tooltipEdit;

	public RawImage rawImage;
	public RectTransform rawImageRect;
	public Text titanName;
	public SpriteSwapper titanProperty;
	public Text bonusTitanText;
	public GameObject emptyPropertyIcon;
	public GameObject emptyTitanBackground;

	private GuildHubType currentType;
	private int currentGuildType;
	private int currentFlag;
	private int languageId;
	private int currentTitanId;
	private GameObject currentTitanGO;
}
