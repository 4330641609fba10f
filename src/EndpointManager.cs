/*
 * Fetches a JSON endpoints descriptor from a CDN at startup and then every ten minutes, and acts
 * on it with popups. Initialize downloads the descriptor, blocks on forced-update or maintenance
 * flags, stores the result as the baseline in initialEndpoints and only then arms the periodic
 * timer. Update then starts CheckForNewData outside battles, which repeats the download and update
 * check and asks for a restart if the game server or asset bundle location differs from the
 * baseline. Every download goes through DownloadEndpoints, whose callbacks feed flags that the
 * callers poll each frame.
 */
using System;
using System.Collections;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public partial class EndpointManager : Singleton<EndpointManager>
{

    public EndpointManager()
    {
    }

    /// <summary>
    /// The locals below are captured by the callbacks, so the coroutine learns the download result
    /// through them rather than through a return value.
    /// </summary>
    public IEnumerator Initialize(Action<string, EndpointsObject> onComplete)
    {
        string url = null;
        EndpointsObject endpointsObj = null;
        bool downloading = true;
        bool receivedError = false;

        // DownloadEndpoints calls onComplete on every path, including failures, so downloading
        // always clears; a network error also calls onError first, which sets receivedError.
        yield return DownloadEndpoints(
            (u, e) =>
            {
                url = u;
                endpointsObj = e;
                downloading = false;
            },
            error =>
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_Issue,
                                                     ScriptLocalization.TXT_SCRIPTS_Connection_CouldNotConnect,
                                                     StartSceneManager.RestartGame);
                receivedError = true;
            });
        // wait for endpoints request to finish
        while (downloading)
        {
            yield return null;
        }
        // On failure the connection popup restarts the game, so nothing after this runs and
        // onComplete is never called.
        if (receivedError)
        {
            // bail out.
            yield break;
        }

        // Each check's loop has no exit when its flag is set, so a required update or maintenance
        // mode stops initialization here for good.
        yield return CheckForGameUpdate(endpointsObj);
        yield return CheckForMaintenanceMode(endpointsObj);

        // Baseline that CheckForNewData compares later descriptors against.
        initialEndpoints = endpointsObj;

        // start a periodic check in case the endpoints change.
        // we don't wat to start this until after all the popups are
        // shown and handled from the previous checks.
        interval = 600.0f;
        nextCheck = Time.realtimeSinceStartup + interval;

        // onComplete is optional; a null callback is skipped.
        if (onComplete != null)
        {
            onComplete(url, endpointsObj);
        }
    }

    void ShowUpdatePopup(EndpointsObject endpointsObj)
    {
        PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_NewVersion,
                                             ScriptLocalization.TXT_SCRIPTS_Connection_VersionAvailable,
                                             ScriptLocalization.TXT_SCRIPTS_Connection_Update,
                                             () =>
                                             {
                                                 // After opening the store link the same popup is
                                                 // shown again, so it can never be dismissed to keep
                                                 // playing.
                                                 Application.OpenURL(endpointsObj.downloadUrl);
                                                 ShowUpdatePopup(endpointsObj);
                                             },
                                             ColorConstants.buttonGreen);
    }

    void ShowMaintenanceModePopup()
    {
        PopupManager.Instance().NewOkayPopup(
            LocUtil.Localize("TXT_SCRIPTS_Connection_MaintenanceModeTitle"),
            LocUtil.Localize("TXT_SCRIPTS_Connection_MaintenanceModeInfo"),
            ScriptLocalization.TXT_UI_Generic_OKAY, StartSceneManager.RestartGame, Color.green);
    }

    IEnumerator CheckForGameUpdate(EndpointsObject endpointsObj)
    {
        if (endpointsObj.updateRequired && endpointsObj.downloadUrl != null)
        {
            ShowUpdatePopup(endpointsObj);

            // block any other processing until user responds.
            while (true)
                yield return null;
        }
    }

    IEnumerator CheckForMaintenanceMode(EndpointsObject endpointsObj)
    {
        if(endpointsObj.maintenance_mode)
        {
            ShowMaintenanceModePopup();

            // block any other processing until user responds.
            while (true)
                yield return null;
        }
    }

    public IEnumerator DownloadEndpoints(Action<string, EndpointsObject> onComplete, Action<string> onError)
    {
        // Whole seconds since the Unix epoch, appended as the ts query value so each request URL
        // differs.
        System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        int ts = (int)(System.DateTime.UtcNow - epoch).TotalSeconds;
        string bundlePath = string.Empty;
        string bundleName = string.Empty;
        GameEnvironmentSettings settings = Resources.Load<GameEnvironmentSettings>("env_settings");
        // Falls back to the default settings asset when env_settings is absent.
        if (settings == null)
        {
            settings = Resources.Load<GameEnvironmentSettings>("env_settings_default");
        }
        string versionFolder = settings.buildNum != 0 ? ("v" + settings.buildNum.ToString() + "/") : string.Empty;
        bundleName = "release-";
        bundlePath = versionFolder + "android-";

        string endpointTypeSubfolder = string.Empty;
        if (settings.endpoint_type != null && !string.IsNullOrEmpty(settings.endpoint_type))
        {
            endpointTypeSubfolder = settings.endpoint_type + "/";
        }

        // With buildNum 12 and endpoint_type "qa" this gives
        // "qa/v12/android-release-endpoint.json"; with buildNum 0 and no type it is
        // "android-release-endpoint.json".
        var file = endpointTypeSubfolder + bundlePath + bundleName + "endpoint" + ".json";

        var url = "https://cdn-endpoints.game.example/" + file + "?ts=" + ts;

        Debug.LogWarning(">>> Getting endpoint: " + url);

        WWW www = new WWW(url);
        while (!www.isDone)
        {
            yield return null;
        }
        // onComplete still runs after onError so callers polling a completion flag stop waiting.
        if (www.error != null)
        {
            Debug.LogError("Error downloading server endpoints:\n" + url + "\n" + www.error);
            if (onError != null)
            {
                onError(www.error);
            }
            onComplete(url, null);
            yield break;
        }
        var endpointsObj = JsonConvert.DeserializeObject<EndpointsObject>(www.text);
        // A body that deserializes to null reaches onError but still passes null to onComplete,
        // which callers treat as failure.
        if (endpointsObj == null)
        {
            Debug.LogError("Error deserializing server endpoints:\n" + url);
            if (onError != null)
            {
                onError(www.error);
            }
        }
        onComplete(url, www.error != null ? null : endpointsObj);
    }

    #region Handle periodic checks for new endpoints

    void Update()
    {
        // Nothing runs until interval is positive, which Initialize sets only after its checks
        // pass; during battle the check is postponed, not dropped.
        if (interval > 0 && Time.realtimeSinceStartup >= nextCheck
            && GameStateManager.GetGameState() != GameState.Battle)
        {
            // Advances by whole intervals past the current time so missed intervals trigger a
            // single check: with nextCheck 1000, interval 600 and time 2300, nextCheck becomes
            // 2800 and one download starts.
            while (nextCheck <= Time.realtimeSinceStartup)
            {
                nextCheck += interval;
            }

            this.StartCoroutine(CheckForNewData());
        }
    }

    public IEnumerator CheckForNewData()
    {
        string url = null;
        EndpointsObject endpointsObj = null;
        bool downloading = true;

        // No error callback is passed, so a failed periodic download shows no popup and ends
        // quietly at the null check below.
        yield return DownloadEndpoints(
            (u, e) =>
            {
                url = u;
                endpointsObj = e;
                downloading = false;
            },
            null);
        while (downloading)
        {
            yield return null;
        }

        if (endpointsObj == null)
        {
            yield break;
        }

        // A newly required update blocks here exactly as it does at startup.
        yield return CheckForGameUpdate(endpointsObj);

        // check if the assets go changed from the initial check.
        // the game server endpoint might have changed as well, but there is
        // not any reason for them to change independently, and things cannot be
        // properly updated if the asset bundle server does not match the game server
        if (endpointsObj.gameServer != initialEndpoints.gameServer
            || endpointsObj.assetBundleLocation != initialEndpoints.assetBundleLocation)
        {
            PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_RestartRequired_Title.ToUpper(),
                                                 ScriptLocalization.TXT_SCRIPTS_RestartRequired_Description,
                                                 ScriptLocalization.TXT_SCRIPTS_RestartRequired_ButtonRestart.ToUpper(),
                                                 StartSceneManager.RestartGame,
                                                 ColorConstants.buttonGreen);
        }
    }

    #endregion Handle periodic checks for new endpoints

}
