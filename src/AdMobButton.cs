/*
 * Shows a button for the "village" ad-view quota, reading its remaining watch count and seconds to
 * refresh from AdUnitManager. With views left, a click opens the ad popup menu and hands it this
 * button; with none left, it shows a tooltip with the countdown. Refresh sets the label,
 * desaturation and alerts from the current count, and the display changes only when Refresh is
 * called.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class AdMobButton : MonoBehaviour
{
	[SerializeField]
	private Text m_ButtonText;

	private bool m_VideoRequested = false;
	private bool m_VideoPlaying = false;

	void Start ()
	{
		Refresh ();
	}

	public void OnClick ()
	{
		if (Singleton<AdUnitManager>.Instance.GetRemainingWatchCount ("village") > 0) {
			VillageManager.Instance.OpenMenu<menu_AdMobViewer> (VillageManager.MenuType.Menu_AdmobPopUp, delegate(menu_AdMobViewer menu) {
				menu.Setup (this);
			});
		} else {
			int secondsToRefresh = Singleton<AdUnitManager>.Instance.GetSecondsToRefresh ("village");
			string timeDisplay = TimeStringConverter.SecToString (secondsToRefresh, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			// The fetched tooltip only supplies the header and a format string, and the countdown
			// is passed in as its argument.
			GSTooltip gSTooltip = GSStaticData<GSTooltip>.ByID ("AdMob_VillageButtonNoViews");
			GSTooltip tooltip = new GSTooltip {
				localizedHeaderText = gSTooltip.localizedHeaderText,
				localizedInfoText = LocUtil.Localize (gSTooltip.infoText, timeDisplay)
			};
			Tooltip.Get ().OpenTooltip (tooltip);
		}
	}
		
	public void Refresh ()
	{
		// An inactive button skips the whole update, including alerts, so its label and
		// notifications stay as they were.
		if (this.gameObject == null || !this.gameObject.activeSelf) {
			return;
		}

		if (Singleton<AdUnitManager>.Instance.GetRemainingWatchCount ("village") > 0) {

			m_ButtonText.text = LocUtil.Localize ("TXT_UI_AdMob_Free");
			UIDesaturater.SetDesaturated (this.gameObject, false);

		} else {
			
			int secondsToRefresh = Singleton<AdUnitManager>.Instance.GetSecondsToRefresh ("village");
			m_ButtonText.text = TimeStringConverter.SecToString (secondsToRefresh, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			UIDesaturater.SetDesaturated (this.gameObject, true);
		}

		UpdateNotifications ();
	}

	private void UpdateNotifications ()
	{
		// Clearing first leaves at most one alert from here, and none at zero views.
		AlertManager.Get ().ClearNotifications (AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.AdViews, true);

		int remainingWatchcount = Singleton<AdUnitManager>.Instance.GetRemainingWatchCount ("village");
		if (remainingWatchcount > 0) {
			AlertManager.Notify (34, remainingWatchcount, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.AdViews);
		}
	}
}
