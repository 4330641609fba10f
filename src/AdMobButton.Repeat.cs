/*
 * Drives a button for the "village" ad unit: while it has watches left, the button reads as free
 * and clicking opens the ad viewer menu. Once none remain, the button is greyed out, shows the
 * wait time, and clicking opens a tooltip instead. Start and Refresh recompute the label and grey
 * state from AdUnitManager, then rebuild the ad-view alert.
 */
using UnityEngine;

public partial class AdMobButton : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        Refresh();
    }

    public void OnClick()
    {
        if (Singleton<AdUnitManager>.Instance.GetRemainingWatchCount("village") > 0)
        {
            // The callback hands this button to the menu once it is open.
            VillageManager.Instance.OpenMenu<menu_AdMobViewer>(VillageManager.MenuType.Menu_AdmobPopUp, (menu) =>
            {
                menu.Setup(this);
            });
        }
        else
        {
            //show a tooltip that they need to wait for an ad to refresh
            int seconds = Singleton<AdUnitManager>.Instance.GetSecondsToRefresh("village");
            string time = TimeStringConverter.SecToString(seconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);

            GSTooltip tooltip = GSStaticData<GSTooltip>.ByID("AdMob_VillageButtonNoViews");
            // Builds a new tooltip that keeps the header and puts the formatted time into the info
            // text, leaving the entry returned by ByID unchanged.
            GSTooltip localizedTooltip = new GSTooltip { localizedHeaderText = tooltip.localizedHeaderText, localizedInfoText = LocUtil.Localize(tooltip.infoText, time) };

            Tooltip.Get().OpenTooltip(localizedTooltip);
        }
    }

    public void Refresh()
    {
        // On an inactive object the label, grey state and alerts keep their previous values until
        // Refresh runs again while active.
        if (this.gameObject == null || !this.gameObject.activeSelf)
        {
            return;
        }
        if (Singleton<AdUnitManager>.Instance.GetRemainingWatchCount("village") > 0)
        {
            //show the ad button
            m_ButtonText.text = LocUtil.Localize("TXT_UI_AdMob_Free");
            UIDesaturater.SetDesaturated(this.gameObject, false);

        }
        else
        {
            int seconds = Singleton<AdUnitManager>.Instance.GetSecondsToRefresh("village");

            m_ButtonText.text = TimeStringConverter.SecToString(seconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            UIDesaturater.SetDesaturated(this.gameObject, true);
        }
        UpdateNotifications();
    }

    private void UpdateNotifications()
    {
        //clear any existing notifications
        AlertManager.Get().ClearNotifications(AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.AdViews, true);


        //determine if there should be a notification
        int watchCount = Singleton<AdUnitManager>.Instance.GetRemainingWatchCount("village");
        // Because earlier alerts were just cleared, a count of zero leaves no ad-view alert at
        // all.
        if (watchCount > 0)
        {
            AlertManager.Notify(34, watchCount, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.AdViews);
        }
    }
}
