/*
 * Shows how many daily actions remain in a progression event, or a countdown to their reset, plus
 * a tooltip that can open by itself. Setup uses cached progress if present; otherwise the object
 * is hidden and GetProgress asks the server, whose callback reveals it and runs SetupInternal.
 * SetupInternal either writes the remaining count or arms m_RefreshTimer, which Update ticks once
 * a second until the reset time passes and progress is fetched again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressionEventDailyActionInfo : MonoBehaviour
{
    [SerializeField] private Text m_Text;
    [SerializeField] private Button m_InfoButton;

    //  Tooltip
    [SerializeField] private GameObject m_TooltipContainer;
    [SerializeField] private Text m_TooltipHeaderText;
    [SerializeField] private Text m_TooltipBodyText;
    private RectTransform m_TooltipTransform;

    private ProgressionEvent m_EventData;
    private ProgressionEventProgress m_EventProgress;

    /// <summary>
    /// Null means idle; m_RefreshTimer runs 0 to 1 second per countdown tick, m_TooltipTimer 0 to
    /// 0.5 before the auto tooltip.
    /// </summary>
    private float? m_RefreshTimer;
    private float? m_TooltipTimer;
    private long m_ResetTimestamp;

    //  Engine Functions
    private void Start()
    {
        m_InfoButton.onClick.AddListener(OnInfoButtonClicked);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            // Pressing R removes this event's stored auto-tooltip key from PlayerPrefs.
            PlayerPrefs.DeleteKey("ProgressionEventDailyActionAutoTooltip" + m_EventData.id);
        }

        if (m_RefreshTimer.HasValue)
        {
            // Clamp01 caps the timer at 1, so each tick restarts from 0 and any surplus frame time
            // is dropped.
            m_RefreshTimer = Mathf.Clamp01(m_RefreshTimer.Value + Time.deltaTime);
            if (m_RefreshTimer >= 1)
            {
                m_RefreshTimer = 0;

                long remainingValue = m_ResetTimestamp - DBTimeHelper.GetCurrentDBTimestamp();
                if (remainingValue >= 0)
                {
                    string remaining = TimeStringConverter.SecToString((int)remainingValue, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
                    m_Text.text = LocUtil.Localize(m_EventData.dailyActionsTimerText, remaining).Replace("\n", " ");
                }
                else
                {
                    // Once the reset time passes, the countdown stops and fresh progress is
                    // requested.
                    m_RefreshTimer = null;
                    GetProgress();
                }
            }
        }

        if (m_TooltipTimer.HasValue)
        {
            m_TooltipTimer = Mathf.Clamp(m_TooltipTimer.Value + Time.deltaTime, 0f, 0.5f);
            if (m_TooltipTimer >= 0.5f)
            {
                m_TooltipTimer = null;
                ShowTooltip();
            }
        }

        // m_TooltipTransform stays null until Setup, so this close-on-outside-click is skipped
        // before then.
        if (m_TooltipContainer.activeInHierarchy && m_TooltipTransform != null && Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(m_TooltipTransform, Input.mousePosition))
        {
            HideToolTip(false);
        }
    }

    //  Public Methods
    public void Setup(ProgressionEvent eventData)
    {
        m_TooltipTransform = m_TooltipContainer.transform as RectTransform;
        m_EventData = eventData;
        m_EventProgress = m_EventData.GetProgress();
        if (m_EventProgress == null)
        {
            // Stays hidden until the server returns progress; GetProgress's callback reactivates
            // it.
            gameObject.SetActive(false);
            //  Get the Event Progress to setup our UI
            GetProgress();
        }
        else
        {
            SetupInternal();
        }
    }

    private void SetupInternal()
    {
        if (m_EventProgress.DailyActions.HasActionsRemaining)
        {
            ProgressionEventDailyActions dailyActions = m_EventData.GetProgress().DailyActions;
            int actionsRemaining = dailyActions.RemainingActions;
            m_Text.text = LocUtil.Localize(m_EventData.dailyActionsRemainingText, actionsRemaining, dailyActions.MaxDailyActions).Replace("\n", " ");
        }
        else
        {
            // Starting at 1 makes the direct Update call write the countdown text at once instead
            // of a second later.
            m_RefreshTimer = 1;
            m_ResetTimestamp = m_EventData.GetProgress().DailyActions.ResetTimestamp;
            Update();
        }

        SetupTooltip();
        HideToolTip(true);

        // The auto tooltip is marked seen as soon as it is scheduled, before it appears half a
        // second later.
        if (!string.IsNullOrEmpty(m_EventData.dailyActionsAutoTooltipID) && !m_EventData.DidShowDailyActionAutoTooltip())
        {
            m_TooltipTimer = 0;
            m_EventData.MarkDailyActionAutoTooltipSeen();
        }
    }

    private void SetupTooltip()
    {
        GSTooltip tooltipData = GSStaticData<GSTooltip>.ByID(m_EventData.dailyActionsAutoTooltipID);
        m_TooltipHeaderText.text = tooltipData.localizedHeaderText;
        m_TooltipBodyText.text = tooltipData.localizedInfoText;

        // Rebuilding first makes rect.height reflect the new text; a 200-unit-tall tooltip is then
        // raised to y = 100.
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_TooltipTransform);

        float tipHeight = m_TooltipTransform.rect.height / 2f;
        m_TooltipTransform.anchoredPosition = new Vector2(0f, tipHeight);
    }

    //  UI Logic Functions
    private void HideToolTip(bool instant)
    {
        if (instant)
        {
            m_TooltipContainer.SetActive(false);
        }
        else
        {
            ZoopAnimation.StartZoop(m_TooltipContainer, false);
        }
    }

    private void ShowTooltip()
    {
        ZoopAnimation.StartZoop(m_TooltipContainer, true);
    }

    //  UI Functions
    private void OnInfoButtonClicked()
    {
        ShowTooltip();
    }

    //  Backend Functions
    private void GetProgress()
    {
        ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(m_EventData.id, delegate (ProgressionEventProgress progress)
        {
            if (progress != null)
            {
                m_EventProgress = progress;
                // Shown only when the next daily reset falls no later than the event's scheduled
                // end; null progress leaves it hidden.
                if (m_EventProgress.DailyActions.ResetTimestamp <= DBTimeHelper.ConvertToTimestamp(m_EventData.schedule.end))
                {
                    gameObject.SetActive(true);
                    SetupInternal();
                }
            }
        });
    }
}
