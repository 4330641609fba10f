/*
 * Shows one ad unit's watch count and refresh countdown in a dev panel and rereads AdUnitManager
 * about once a second. Its buttons reset the watch count or the refresh time, or record a watched
 * ad, and each action calls Setup when it completes so the row shows the new state.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public partial class listItem_DevAdUnit : MonoBehaviour {

    private void Awake() {
        m_ResetAdsWatchedButton.onClick.AddListener(OnResetAdsWatchedButtonClicked);
        m_ResetTimestampButton.onClick.AddListener(OnResetRefreshTimestampButtonClicked);
        m_WatchAdButton.onClick.AddListener(OnWatchAdButtonClicked);
    }

    private void Update() {
        // Clamping drops any overflow: with 0.3 s frames the timer goes 0.3, 0.6, 0.9, then 1.0
        // instead of 1.2, so the refresh runs and the extra 0.2 s is lost.
        m_Timer = Mathf.Clamp01(m_Timer + Time.deltaTime);
        if (m_Timer < 1) return;
        m_Timer = 0;

        Setup();
    }

    public void Setup(string adUnitID) {
        m_AdUnitID = adUnitID;
        Setup();
    }

    private void Setup() {
        m_AdUnitIdText.text = string.Format("ID: {0}", m_AdUnitID);

        int remainingWatchCount = Singleton<AdUnitManager>.Instance.GetRemainingWatchCount(m_AdUnitID);
        int maxWatchCount = GSStaticData<GSAdUnit>.ByID(m_AdUnitID).AdsPerPeriod;
        // With 5 allowed per period and 2 remaining, this shows 3/5.
        m_AdsWatchedText.text = string.Format("Ads Watched {0}/{1}", maxWatchCount - remainingWatchCount, maxWatchCount);

        int secondsToRefresh = Singleton<AdUnitManager>.Instance.GetSecondsToRefresh(m_AdUnitID);
        if (secondsToRefresh > 0) {
            string timestampStr = TimeStringConverter.SecToString(secondsToRefresh, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            m_RefreshTimestampText.text = string.Format("Refresh: {0}", timestampStr);
        }
        else {
            m_RefreshTimestampText.text = "Refresh: 0h0m";
        }
        
        // Watching is blocked once no watches remain in the period.
        m_WatchAdButton.interactable = remainingWatchCount > 0;
    }

    private void OnResetAdsWatchedButtonClicked() {
        Singleton<AdUnitManager>.Instance.DevResetAdsWatched(m_AdUnitID, Setup);
    }

    private void OnResetRefreshTimestampButtonClicked() {
        Singleton<AdUnitManager>.Instance.DevResetRefreshTimestamp(m_AdUnitID, Setup);
    }

    private void OnWatchAdButtonClicked() {
        // After the watch is recorded, the row refreshes and the reward sequence screen opens with
        // the server response.
        Singleton<AdUnitManager>.Instance.OnAdWatched(m_AdUnitID, (ServerObj_Response response) => {
            Setup();
            // "Swap" to reward sequence
            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence
                , (RewardSequenceScreen menu) => {
                    menu.Setup(response, RewardSequenceScreen.Skintype.Treasure, null, null, false);
                }
            );
        });
    }
}
