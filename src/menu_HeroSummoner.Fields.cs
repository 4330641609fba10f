using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

// The hero summoner: the portal it spawns, the key list and the key dragged onto the portal, the
// result and out-of-keys menus, the tutorial flags, and the wait for the server's answer.
public partial class menu_HeroSummoner
{
	private static int s_starPointsNeeded;

	private SummonPortalBehaviour mInstance;
	private float mServerResponseTimer = -1f;
	private PlaySoundResult mMagicSound;
	private Vector3 droppedKeyPosition;
	private float keyAnimationTimer;
	private bool m_isDragging;
	private bool m_wasDraggingKey;
	private expandListItem_SummonKey m_CurrentKeyItem;
	private submenu_SummonerProgressionTracker m_EventProgressionTracker;

	public bool isDoingTutorialDrag;
	public bool isDoingTutorialKey;
	public bool isTutorialSummonFaked;
	public bool isTutorialCentuar;

	public SummonPortalBehaviour m_Prefab;
	public GameObject expandListItemPrefab;
	public ScrollBox m_KeyList;
	public subMenu_SummonResult m_SummonResultMenu;
	public submenu_SummonOutOfKeys m_OutOfKeysMenu;
	public submenu_ShopPotentialSummons m_PotentialSummonsMenu;
	public submenu_SummonerProgressionTracker m_EventProgressionTrackerPrefab;
	public RectTransform m_EventProgressionTrackerLocator;
	public Text m_CollectedText;
	public Text m_DuplicateText;
	public GameObject m_SummonSection;
	public GameObject m_FloatKeySection;
	public GameObject m_ButtonClose;
	public SpriteSwapper m_FloatingKeyImage;
	public RectTransform m_KeyTarget;
	public RectTransform noSummonSection;
	public UIAnimationSequence m_StarKeyAnimationSequence;
	public Image m_StarKeyFillBar;
	public ZoopAnimation m_LoadingSpinner;
}
