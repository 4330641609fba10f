using System;
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

// The reward sequence's scene references and state: the card (chest and card skeletons, renderer,
// reward card item and hero token fill), the texts and where they slide, the ad and back buttons,
// the small copies for the summary with their scales by screen shape, and what is being shown.
public partial class RewardSequenceScreen
{
    // The screen shapes the summary scales are chosen by.
    public enum Aspect
    {
        asp169,
        asp1610,
        asp43,
        asp54
    }

    public CanvasGroup cg;
    public Text titleText;
    public Text typeText;
    public Text descriptionText;
    public Transform textAreaPosition;
    public GameObject zoopCounterTextGO;
    public GameObject ChestSkeleton;
    public GameObject CardSkeleton;
    public MeshRenderer CardRenderer;
    public HeroTokenFillMenu heroTokenFillMenu;
    public GameObject rewardCardItemPrefab;
    public Transform RewardCardItemSpawnPos;
    public Button adMobButton;
    public AndroidBackButton androidButton;

    private ServerObj_Response response;
    private Skintype chestType;
    private DB.SideQuestDB.SideQuest sideQuest;
    private Action closeCallback;
    private bool m_IsQuickLoot;
    private bool isPVP;
    private int rewardCounter;
    private bool oneItemOnly;
    private float aspectRatio;
    private Aspect currentAspect;
    private int titleTextXPosition;
    private Vector3 initialTextAreaPosition;

    private RewardCardItem rewardCardItem;
    private Spine.Unity.SkeletonAnimation chestAnim;
    private Spine.Unity.SkeletonAnimation cardAnim;
    private bool hero;
    private GSCharacter currentCharacter;
    private int currentTokenQty;

    private List<RewardCardItem> finalRewards;
    private Dictionary<int, float> rewardCardScales43;
    private Dictionary<int, float> rewardCardScales169;
    private Dictionary<int, float> rewardCardScales1610;
    private Dictionary<int, string> raritySkinNames;
    private HashSet<string> m_DontDisableCanvases;
    private List<Canvas> canvasesToDisable;

    private bool _mousePressed;
    private bool skipAll;
    private bool skipFinal;
    private bool isFinalSequence;
    private bool videoRequested;
    private bool m_HasBonusLoot;
}
