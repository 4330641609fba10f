/*
 * Shows a raid event's rage boost as a vertical slider split into equal bands, one per boost tier
 * loaded for the event. Initialize loads the tiers, puts a level marker at the lower edge of every
 * band but the first, then Refresh reads the cached boost level and sets the slider, multiplier
 * text, decay countdown and tracker position. Update ticks the countdown down each second and
 * calls Refresh again once m_UpdateTimer passes s_UpdateInterval. OnSliderChanged picks Spine
 * effects by comparing the new slider value with the previous one.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class EventRaidRageBoostMeter : MonoBehaviour
{
    [SerializeField] private Slider m_BoostSlider;
    [SerializeField] private RectTransform m_MultiplierTracker;
    [SerializeField] private Text m_Multiplier;
    [SerializeField] private Text m_DecayTimer;
    [SerializeField] private GameObject m_MarkerPrefab;
    [SerializeField] private RectTransform m_MarkerParent;
    [SerializeField] private Button m_InfoButton;

    [SerializeField] private SkeletonGraphic m_SkeletonGraphic;
    [SerializeField] private SkeletonGraphic m_LoopingGraphic;

    private RaidEvent m_Event;
    private List<GSRaidEventBoostTier> m_BoostTiers = new List<GSRaidEventBoostTier>();
    private List<listItem_EventRaidBoostMarker> m_Markers = new List<listItem_EventRaidBoostMarker>();
    /// <summary>
    /// Accumulates frame time so the decay countdown drops by one each whole second; the surplus
    /// past a second is carried over.
    /// </summary>
    private float m_DisplayTimer = 0;
    private int m_DecaySeconds;
    private float m_UpdateTimer;
    /// <summary>
    /// Slider value from the previous OnSliderChanged call, used to tell a rise from a drop or no
    /// change.
    /// </summary>
    private float m_OldSliderValue;

    private static readonly float s_UpdateInterval = 10;

    //  Setup Functions
    public void Initialize(RaidEvent raidEvent, string eventID)
    {
        m_Event = raidEvent;
        // Tiers are appended in the order ByEventID returns them, and that order stacks their
        // bands from the bottom up; GetInterpolatedValue relies on it when summing passed tiers.
        m_BoostTiers.AddRange(GSRaidEventBoostTier.ByEventID(eventID));
        m_SkeletonGraphic.Initialize(false);
        m_SkeletonGraphic.gameObject.SetActive(false);
        m_LoopingGraphic.Initialize(false);
        m_LoopingGraphic.gameObject.SetActive(false);

        SetTierMarkers();
        Refresh();
    }

    public void Refresh()
    {
        SetupSlider();
    }

    private void SetTierMarkers()
    {
        if (m_BoostTiers.Count == 0)
        {
            return;
        }

        // Each tier gets an equal band: with a 300-unit-tall parent and three tiers, markers for
        // tiers 1 and 2 land at yMin + 100 and yMin + 200.
        float increment = m_MarkerParent.rect.height / m_BoostTiers.Count;
        float yVal = m_MarkerParent.rect.yMin;
        float xVal = 0;

        for (int i = 0; i < m_BoostTiers.Count; ++i)
        {
            Vector2 markerPosition = new Vector2(xVal, yVal);

            if (i > 0) // skip first tier, else would end up instantiating outside the frame of the markers container
            {
                CreateMarker(m_BoostTiers[i], markerPosition);
            }
            yVal += increment;
        }
    }

    private void CreateMarker(GSRaidEventBoostTier tier, Vector2 position)
    {
        GameObject newObj = GameObject.Instantiate(m_MarkerPrefab);
        if (newObj != null)
        {
            RectTransform newObjTransform = newObj.transform as RectTransform;
            // Passing false keeps the prefab's local layout, so the anchoredPosition below is
            // relative to m_MarkerParent.
            newObjTransform.SetParent(m_MarkerParent, false);
            newObjTransform.anchoredPosition = position;

            listItem_EventRaidBoostMarker marker = newObj.GetComponent<listItem_EventRaidBoostMarker>();
            marker.Setup(m_Event, tier);

            newObj.SetActive(true);
            m_Markers.Add(marker);
        }
    }

    //  UI Functions
    private void SetupSlider()
    {
        m_BoostSlider.value = GetInterpolatedValue();

        float trackerAnchor = m_BoostSlider.fillRect.rect.yMax * 2f;
        m_MultiplierTracker.anchoredPosition = new Vector2(m_MultiplierTracker.anchoredPosition.x, trackerAnchor);
    }

    public void OnSliderChanged()
    {
        int topTierIndex = m_BoostTiers.Count - 1;
        int currentLevel = Singleton<RaidEventManager>.Instance.GetCachedBoost(m_Event.id).GetCurrentLevel();

        // The loop effect stays on while the level is at or above the top tier's minimum and is
        // hidden otherwise.
        if (currentLevel >= m_BoostTiers[topTierIndex].MinLevel)
        {
            m_LoopingGraphic.gameObject.SetActive(true);
            m_LoopingGraphic.AnimationState.SetAnimation(0, "Rage_Meter_Bar_Full_FX_Loop", true);
            m_LoopingGraphic.AnimationState.Update(0f);
        }
        else
        {
            m_LoopingGraphic.gameObject.SetActive(false);
        }

        // The burst effect plays only on a rise, in its full-bar form once the level reaches the
        // top tier's maximum; Update(0f) applies the new animation at once.
        if (m_BoostSlider.value > m_OldSliderValue)
        {
            m_SkeletonGraphic.gameObject.SetActive(true);

            if (currentLevel >= m_BoostTiers[topTierIndex].MaxLevel)
            {
                m_SkeletonGraphic.AnimationState.SetAnimation(0, "Rage_Meter_Bar_Full_FX", false);
            }
            else
            {
                m_SkeletonGraphic.AnimationState.SetAnimation(0, "Rage_Meter_Small_Increase_FX", false);
            }

            m_SkeletonGraphic.AnimationState.Update(0f);
        }

        m_OldSliderValue = m_BoostSlider.value;
    }

    private float GetInterpolatedValue()
    {
        // Example with four tiers covering levels 0-9, 10-19, 20-29 and 30-39 at level 15: tier 0
        // is passed and adds 0.25, tier 1 matches with InverseLerp(10, 19, 15) ≈ 0.56, which
        // ConvertRange fits into that tier's 0.25 share before the loop stops.
        float tierValue = 1f / m_BoostTiers.Count;
        float value = 0;

        RaidEventBoostData boostData = Singleton<RaidEventManager>.Instance.GetCachedBoost(m_Event.id);
        // With no cached boost the level counts as 0.
        int currentLevel = boostData != null ? boostData.GetCurrentLevel() : 0;

        for (int i = 0; i < m_BoostTiers.Count; ++i)
        {
            if (currentLevel >= m_BoostTiers[i].MinLevel && currentLevel <= m_BoostTiers[i].MaxLevel)
            {
                float levelRange = m_BoostTiers[i].MinLevel;
                float interp = Mathf.InverseLerp(levelRange, m_BoostTiers[i].MaxLevel, currentLevel);
                float tierValueInterp = MathUtil.ConvertRange(interp, 0f, 1f, 0f, tierValue);

                value += tierValueInterp;
                m_Multiplier.text = $"{m_BoostTiers[i].Multiplier}x";

                // Only the matching tier updates the multiplier and decay texts; a level in no
                // tier leaves them unchanged.
                m_DecaySeconds = boostData != null ? boostData.GetSecondsUntilMultiplierDecay() : 0;
                m_DecayTimer.text = TimeStringConverter.SecToString(m_DecaySeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
                m_UpdateTimer = s_UpdateInterval;

                break;
            }
            else if (currentLevel > m_BoostTiers[i].MaxLevel)
            {
                value += tierValue;
            }
        }

        return value;
    }

    public void OnInfoButtonClicked()
    {
        Tooltip.Get().OpenTooltip("RageMeter");
    }

    private void Update()
    {
        m_DisplayTimer += Time.deltaTime;
        m_UpdateTimer += Time.deltaTime;

        if (m_DisplayTimer > 1)
        {
            m_DisplayTimer--;
            // Decremented locally between refreshes instead of asking the boost data every second.
            m_DecaySeconds--;
            m_DecayTimer.text = TimeStringConverter.SecToString(m_DecaySeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        }

        //  Rough check to see if the boost needs to be refreshed.
        if (m_UpdateTimer > s_UpdateInterval)
        {
            Refresh();
        }
    }
}
