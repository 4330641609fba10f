/*
 * Shows a debug row for one ad unit: its ID, ads watched against the per-period limit, and the
 * time until refresh. The row redraws itself about once a second. The public Setup stores the ID
 * that every later redraw reads. Its buttons ask AdUnitManager to reset the watch count, reset the
 * refresh timestamp, or record a watched ad. Each request passes the redraw as its callback. A
 * watched ad also opens the reward sequence menu with the server response.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_DevAdUnit : MonoBehaviour
{
	[SerializeField]
	private Text m_AdUnitIdText;

	[SerializeField]
	private Button m_ResetAdsWatchedButton;

	[SerializeField]
	private Button m_ResetTimestampButton;

	[SerializeField]
	private Button m_WatchAdButton;

	[SerializeField]
	private Text m_AdsWatchedText;

	[SerializeField]
	private Text m_RefreshTimestampText;

	private string m_AdUnitID;

	private float m_Timer;

	private void Awake()
	{
		m_ResetAdsWatchedButton.onClick.AddListener(OnResetAdsWatchedButtonClicked);
		m_ResetTimestampButton.onClick.AddListener(OnResetRefreshTimestampButtonClicked);
		m_WatchAdButton.onClick.AddListener(OnWatchAdButtonClicked);
	}

	private void Update()
	{
		// Clamp01 keeps the timer within 0 to 1. At 0.3 s per frame it reads 0.3, 0.6 and 0.9,
		// then 1.0, which triggers a redraw and a reset. A long frame therefore never carries
		// extra time forward.
		m_Timer = Mathf.Clamp01(m_Timer + Time.deltaTime);
		if (m_Timer < 1f)
		{
			return;
		}
		m_Timer = 0f;
		Setup();
	}

	public void Setup(string adUnitID)
	{
		m_AdUnitID = adUnitID;
		Setup();
	}

	private void Setup()
	{
		m_AdUnitIdText.text = $"ID: {m_AdUnitID}";
		int remainingWatchCount = Singleton<AdUnitManager>.Instance.GetRemainingWatchCount(m_AdUnitID);
		int adsPerPeriod = GSStaticData<GSAdUnit>.ByID(m_AdUnitID).AdsPerPeriod;
		// With 5 ads per period and 2 remaining, the text reads "Ads Watched 3/5".
		m_AdsWatchedText.text = $"Ads Watched {adsPerPeriod - remainingWatchCount}/{adsPerPeriod}";
		int secondsToRefresh = Singleton<AdUnitManager>.Instance.GetSecondsToRefresh(m_AdUnitID);
		// Zero or negative seconds means the refresh is due, so a fixed zero time is shown
		// instead.
		if (secondsToRefresh > 0)
		{
			string refreshTime = TimeStringConverter.SecToString(secondsToRefresh, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			m_RefreshTimestampText.text = $"Refresh: {refreshTime}";
		}
		else
		{
			m_RefreshTimestampText.text = "Refresh: 0h0m";
		}
		// Watching is only allowed while the remaining count is positive.
		m_WatchAdButton.interactable = remainingWatchCount > 0;
	}

	private void OnResetAdsWatchedButtonClicked()
	{
		Singleton<AdUnitManager>.Instance.DevResetAdsWatched(m_AdUnitID, Setup);
	}

	private void OnResetRefreshTimestampButtonClicked()
	{
		Singleton<AdUnitManager>.Instance.DevResetRefreshTimestamp(m_AdUnitID, Setup);
	}

	private void OnWatchAdButtonClicked()
	{
		Singleton<AdUnitManager>.Instance.OnAdWatched(m_AdUnitID, delegate(ServerObjects.ServerObj_Response response)
		{
			Setup();
			VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, delegate(RewardSequenceScreen menu)
			{
				menu.Setup(response, RewardSequenceScreen.Skintype.Treasure);
			});
		});
	}
}
