/*
 * Shows a banner for the next daily tip quest, only while the player's quest keys and level fall
 * inside configured bounds. The banner opens and closes by playing the "Open" animation forward or
 * backward. It closes on a click outside itself, and it plays a sheen effect at a fixed interval.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class DailyGoalTipBanner : MonoBehaviour {

    void Start ()
    {
        m_ParentCanvas = GetComponentInParent<Canvas>();
        m_ToggleButton.onClick.AddListener(OnToggleButtonClicked);
        m_GoButton.onClick.AddListener(OnGoButtonClicked);
    }
	
	void Update ()
    {
        if (m_BannerIsOpen)
        {
            // Any left click outside the banner's rectangle closes it; the camera comes from the
            // parent canvas cached in Start.
            if (Input.GetMouseButtonDown(0) &&
                    RectTransformUtility.RectangleContainsScreenPoint(m_BannerTransform, Input.mousePosition, m_ParentCanvas.GetWorldCamera()) == false)
            {
                ToggleOpenState();
            }
        }

        ShineTimer();

    }

    public void Setup()
    {
        int beginScreenConditionQuestKey = GSProperties.ByIdAsInt("start showing goal tips key");
        int endScreenConditionQuestKey = GSProperties.ByIdAsInt("stop showing goal tips key");
        int endScreenConditionLevel = GSProperties.ByIdAsInt("stop showing goal tips level");

        int level = BlitzHelper.currentUser.GetLevel();
        Dictionary<int, int> userQuestKeysCompleted = BlitzHelper.currentUser.keys;

        // Shows the banner only if the start key is completed, the end key is 0 or not yet
        // completed, and the level is below the cap.
        if (userQuestKeysCompleted.ContainsKey(beginScreenConditionQuestKey) &&
            (endScreenConditionQuestKey == 0 || !userQuestKeysCompleted.ContainsKey(endScreenConditionQuestKey)) &&
            level < endScreenConditionLevel)
        {
            ActiveQuest q = QuestManager.Instance.GetNextDailyTipQuest();

            if (q == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            // The display is rebuilt and reset to a closed idle state only when the quest changes,
            // so repeated Setup calls for the same quest keep the open state.
            if (m_ActiveQuest == null || m_ActiveQuest.ID != q.ID)
            {
                m_BannerIsOpen = false;
                m_Animator.Play("Idle");

                m_ActiveQuest = q;
                m_QuestData = m_ActiveQuest.GetQuestData();

                SetupDisplay();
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

    void ToggleOpenState()
    {
        if (m_BannerIsOpen)
        {
            // Closing plays "Open" from normalized time 1 with Direction -1, and opening plays it
            // from 0 with Direction 1.
            m_Animator.SetFloat("Direction", -1);
            m_Animator.Play("Open", -1, 1);
        }
        else
        {
            m_Animator.SetFloat("Direction", 1);
            m_Animator.Play("Open", -1, 0);
        }
        m_BannerIsOpen = !m_BannerIsOpen;
    }

    void OnToggleButtonClicked()
    {
        ToggleOpenState();
    }

    void OnGoButtonClicked()
    {
        m_GoButtonHandler.OnGoButtonClicked(m_QuestData);
    }

    void ShineTimer()
    {
        m_Timer += Time.deltaTime;

        // The timer keeps running while the banner is closed; each time it passes m_ShineDelay it
        // resets and plays the sheen once without looping.
        if (m_Timer > m_ShineDelay)
        {
            m_Timer = 0;
            m_ShineFX.AnimationState.SetAnimation(0, "Sheen_FX_V2", false);
        }
    }

}
