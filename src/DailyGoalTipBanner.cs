/*
 * Shows a collapsible daily-goal tip banner for the next daily tip quest, and hides it when the
 * user's keys or level rule tips out. Setup decides whether the banner is visible and, only when
 * the quest changes, resets it to closed and refreshes its text. The toggle button and a tap
 * outside the open banner both go through ToggleOpenState, which keeps m_BannerIsOpen in step with
 * the animator. Update also drives a repeating shine effect on its own timer.
 */
using DB;
using UnityEngine;
using UnityEngine.UI;

public partial class DailyGoalTipBanner : MonoBehaviour
{
    [SerializeField]
    private Animator m_Animator;
    [SerializeField]
    private Button m_ToggleButton;
    [SerializeField]
    private Button m_GoButton;
    [SerializeField]
    private Text m_TitleText;
    [SerializeField]
    private Text m_DescriptionText;
    [SerializeField]
    private RectTransform m_BannerTransform;
    [SerializeField]
    private GameObject m_DailyDungeonLockedIcon;

    /// <summary>
    /// Records whether the Open animation was last played forward. Only ToggleOpenState and Setup's
    /// reset change it, and Update reads it.
    /// </summary>
    private bool m_BannerIsOpen;
    private Canvas m_ParentCanvas;
    private ActiveQuest m_ActiveQuest;
    private QuestDB.QuestDaily m_QuestData = null;
    private DailyGoalGoButtonHandler m_GoButtonHandler;

    public Spine.Unity.SkeletonGraphic m_ShineFX;
    public float m_ShineDelay;
    private float m_Timer;

    private DailyGoalTipBanner()
    {
        // Created at construction so the Go button has a handler even before Start runs.
        m_GoButtonHandler = new DailyGoalGoButtonHandler();
    }

    private void Start()
    {
        m_ParentCanvas = GetComponentInParent<Canvas>();

        m_ToggleButton.onClick.AddListener(OnToggleButtonClicked);
        m_GoButton.onClick.AddListener(OnGoButtonClicked);
    }

    private void Update()
    {
        // Closes the open banner on a press outside m_BannerTransform. Presses inside are left for
        // the banner's own buttons.
        if (m_BannerIsOpen && Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(m_BannerTransform, Input.mousePosition, m_ParentCanvas.GetWorldCamera()))
        {
            ToggleOpenState();
        }

        ShineTimer();
    }

    public void Setup()
    {
        int startKey = GSProperties.ByIdAsInt("start showing goal tips key");
        int endKey = GSProperties.ByIdAsInt("stop showing goal tips key");
        int levelToStopShowingTips;
        levelToStopShowingTips = GSProperties.ByIdAsInt("stop showing goal tips level");
        int levelOfCurrentUser = BlitzHelper.currentUser.GetLevel();
        var keys = BlitzHelper.currentUser.keys;
        // Tips show only while the start key is held, the end key is absent, and the user is below
        // the stop level. An end key of 0 turns the end-key check off.
        if (keys.ContainsKey(startKey) && (endKey == 0 || !keys.ContainsKey(endKey)) && levelOfCurrentUser < levelToStopShowingTips)
        {
            ActiveQuest newActiveQuest = null;
            newActiveQuest = QuestManager.Instance.GetNextDailyTipQuest();
            if (newActiveQuest == null)
            {
                gameObject.SetActive(false);
                return;
            }
            else
            {
                gameObject.SetActive(true);
                // Only a different quest resets the banner. Calling Setup again with the same
                // quest keeps its open state and text.
                if (m_ActiveQuest == null || m_ActiveQuest.ID != newActiveQuest.ID)
                {
                    m_BannerIsOpen = false;
                    m_Animator.Play("Idle");
                    m_ActiveQuest = newActiveQuest;
                    m_QuestData = m_ActiveQuest.GetQuestData();
                    SetupDisplay();
                }
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void SetupDisplay()
    {
        m_TitleText.text = m_QuestData.localizedName.ToUpper();
        m_DescriptionText.text = m_QuestData.localizedDescription;

        m_DailyDungeonLockedIcon.SetActive(false);
    }

    private void ToggleOpenState()
    {
        if (m_BannerIsOpen)
        {
            // Closing replays the Open state from its end with Direction at -1, and opening plays
            // it from the start with Direction at 1, so one state serves both ways.
            m_Animator.SetFloat("Direction", -1f);
            m_Animator.Play("Open", -1, 1f);
        }
        else
        {
            m_Animator.SetFloat("Direction", 1f);
            m_Animator.Play("Open", -1, 0f);
        }

        m_BannerIsOpen = !m_BannerIsOpen;
    }

    private void OnToggleButtonClicked()
    {
        ToggleOpenState();
    }

    private void OnGoButtonClicked()
    {
        m_GoButtonHandler.OnGoButtonClicked(m_QuestData);
    }

    private void ShineTimer()
    {
        m_Timer += Time.deltaTime;

        // With an m_ShineDelay of 4, the shine plays once without looping on track 0 after just
        // over 4 seconds of frame time has built up, and the count starts again from 0.
        if (m_Timer > m_ShineDelay)
        {
            m_Timer = 0;
            m_ShineFX.AnimationState.SetAnimation(0, "Sheen_FX_V2", false);
        }
    }
}
