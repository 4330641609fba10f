using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class AppsFlyerManager : Singleton<AppsFlyerManager>
{
    private static readonly string S_APPSFLYER_OFFERWALL_SHORT = "af offerwall short battle to complete";
    private static readonly string S_APSSFLYER_OFFERWALL_TALL = "af offerwall long player level to reach";

    public void ios_receiver () {
        didReceiveConversionData(AppsFlyerTrackerCallbacks.conversionData ?? string.Empty);
    }

    void Awake () {
        Application.runInBackground = true;
        DontDestroyOnLoad(this);

        //Set up all the AppsFlyer Components
        AppsFlyer.setIsDebug(true);

        //Unique to each app
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        LevelManager.OnLevelUpdate += CheckTallOfferwall;

        //Android Specific
#if UNITY_ANDROID || UNITY_IPHONE
        AppsFlyer.setCollectAndroidID(false);
        AppsFlyer.setAppID("com.example.game");
        AppsFlyer.setCollectIMEI(false);
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
        Debug.Log("APPSFLYER INIT CALLED ON ANDROID");
#endif
        AppsFlyer.loadConversionData("AppsFlyerManager");
    }

    private void OnDestroy () {
        LevelManager.OnLevelUpdate -= CheckTallOfferwall;
    }

    public void back_button_pressed_send_to_background () {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            currentActivity.Call<bool>("moveTaskToBack", true);
        }
    }

    // Update is called once per frame
    void Update () {
    }

    public void didReceiveConversionData (string conversionDataJson) {
        Debug.Log("AppsFlyerTrackerCallbacks:: got conversion data = " + conversionDataJson);

        if (conversionDataJson.Contains("Non")) {
            Debug.Log("Non-Organic Install");
        } else {
            Debug.Log("Organic Install");
        }

        var settings = new JsonSerializerSettings {
            NullValueHandling = NullValueHandling.Ignore,
        };

        try {
            conversionData = JsonConvert.DeserializeObject<ConversionData>(conversionDataJson, settings);
        } catch (Exception ex) {
            Debug.LogWarning("Couldn't parse the conversion data into an object: " + ex.Message);
        }
    }

    public void didReceiveConversionDataWithError (string error) {
        Debug.Log("AppsFlyerTrackerCallbacks:: got conversion data error = " + error);
    }

    public void onAppOpenAttribution (string validateResult) {
        Debug.Log("AppsFlyerTrackerCallbacks:: got onAppOpenAttribution  = " + validateResult);
    }

    public void onAppOpenAttributionFailure (string error) {
        Debug.Log("AppsFlyerTrackerCallbacks:: got onAppOpenAttributionFailure error = " + error);
    }

    public void onLogin () {
        Debug.Log("AppsFlyerTrackerCallbacks:: got on Login");

        //get the days since install and different day metrics for AppFlyer
        object daysSinceInstall = Analytics.Instance.GetCommonMetric("days_since_install");
        if (daysSinceInstall != null) {
            if ((int)daysSinceInstall == 7 && !PlayerPrefs.HasKey("sevenDayRetention")) {
                PlayerPrefs.SetInt("sevenDayRetention", 1);
                Dictionary<string, string> eventValue = new Dictionary<string, string>();
                AddGenericPlayerInfoToEvent(ref eventValue);
                SendRichEvent("af_retention_day7", eventValue);
            } else if ((int)daysSinceInstall == 2 && !PlayerPrefs.HasKey("twoDayRetention")) {
                PlayerPrefs.SetInt("twoDayRetention", 1);
                Dictionary<string, string> eventValue = new Dictionary<string, string>();
                AddGenericPlayerInfoToEvent(ref eventValue);
                SendRichEvent("af_retention_day2", eventValue);
            }
        }
    }

    public static void SendRichEvent (string eventName, Dictionary<string, string> eventInfo) {
        AppsFlyer.trackRichEvent(eventName, eventInfo);
    }

    public static void CheckShortOfferwall (bool playerWin, int battleCompleted) {
        //check if the battle has been beaten by the player for the first time
        //and if the battle was won or not, meaning if it has a chance to provide loot
        if (playerWin && !BattleInitData.battleHasBeenBeatenBefore) {
            int minBattleBeforeOffferwallCompleted = GSProperties.ByIdAsInt(S_APPSFLYER_OFFERWALL_SHORT);
            if (battleCompleted == minBattleBeforeOffferwallCompleted) {
                //send "af_offerwall_short" here to AppsFlyer
                Dictionary<string, string> eventValue = new Dictionary<string, string>();
                AddGenericPlayerInfoToEvent(ref eventValue);
                SendRichEvent("af_offerwall_short", eventValue);
                Debug.Log(Core.Str.Build("af_offerwall_short", eventValue.ToString()));
            }
        }
    }

    public static void CheckTallOfferwall (bool newPlayerLevelReached) {
        //check if the level has been reached naturally by a player session and not from rewind hourglasses
        if (newPlayerLevelReached) {
            int playerLevel = BlitzHelper.currentUser.GetLevel();

            int levelReqForOfferwall = GSProperties.ByIdAsInt(S_APSSFLYER_OFFERWALL_TALL);
            if (playerLevel == levelReqForOfferwall) {
                //send "af_offerwall_long" here to AppsFlyer
                Dictionary<string, string> eventValue = new Dictionary<string, string>();
                AddGenericPlayerInfoToEvent(ref eventValue);
                SendRichEvent("af_offerwall_long", eventValue);
                Debug.Log(Core.Str.Build("af_offerwall_long", eventValue.ToString()));
            }
        }
    }

    public static void CheckForStoreActivityOnDay (int dayToCheckFor, GSStoreItems itemBought, ServerObjects.ServerObj_Response respObj) { //this function helps track the store events in the game for different days on AppsFlyer
        DateTime now = DBTimeHelper.GetCurrentDBDateTime();
        DateTime until = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(BlitzHelper.currentUser.creationTimestamp);
        int daysSinceCreation = Mathf.FloorToInt((float)(now - until).TotalDays);

        if ((daysSinceCreation - dayToCheckFor) == 0) { //This is checking that the day is exactly the day we are looking for to keep things in a 24 hour basis
            Dictionary<string, string> eventValue = new Dictionary<string, string>();
            AddGenericPlayerInfoToEvent(ref eventValue);
            eventValue.Add("item_name", itemBought.name);
            DB.CraftingDB.CraftCosts getItemCost = DB.StoreDB.CalculateCraftCosts(itemBought);
            if(dayToCheckFor == 0) {
                if(getItemCost.firstCurrencyCost.type == (int)LocalUser.CurrencyEnum.crowns && getItemCost.firstCurrencyCost.amount > 0) {
                    eventValue.Add("cost_crowns", getItemCost.firstCurrencyCost.amount.ToString());
                    SendRichEvent("day0_shop_crowns", eventValue);
                } else if (getItemCost.firstCurrencyCost.type == (int)LocalUser.CurrencyEnum.coins) {
                    eventValue.Add("cost_coins", getItemCost.firstCurrencyCost.amount.ToString());
                } else if (itemBought.IAPID != 0) {
                    eventValue.Add("cost_iap", getItemCost.firstCurrencyCost.amount.ToString());
                } else {
                    eventValue.Add("currency_other", getItemCost.firstCurrencyCost.type.ToString());
                    eventValue.Add("cost_other", getItemCost.firstCurrencyCost.amount.ToString());
                }
                SendRichEvent("day0_shop_any", eventValue);

            }
        }
    }

    public static void AddGenericPlayerInfoToEvent (ref Dictionary<string, string> Dict) {
        //get current time
        DateTime now = DBTimeHelper.GetCurrentDBDateTime();
        //get creation date
        DateTime until = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(BlitzHelper.currentUser.creationTimestamp);
        //calculate difference and then add it to the event values in milestones
        int secondsSinceCreation = Mathf.FloorToInt((float)(now - until).TotalSeconds);

        Dict.Add("user_id", BlitzHelper.currentUser.ID.ToString());
        Dict.Add("seconds_since_install", secondsSinceCreation.ToString());
    }

    public class ConversionData {
    }
}
