/*
 * Drives the start scene's boot sequence as a Unity coroutine. It reads server endpoints,
 * downloads and preloads asset bundles, and applies device quality settings. It then either
 * continues an already logged-in session or sends control to the login, settings or social-check
 * scene. Start branches on LoginManager.loggedIn, and both branches share static state with the
 * rest of the class, chiefly s_RequiredDownloadsTask and s_RequiredDownloadsDone, which let the
 * required-download coroutine be started once and awaited by Start. Bundle work goes through three
 * Core.ABM handles (menus, env, char) that are fetched or created on demand, and bundles held back
 * until the tutorial ends are queued later by OnTutorialEnd. RestartGame tears all of this down so
 * the sequence can start over.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;


using BestHTTP;

using System.Text;
using Prime31;

using Facebook.Unity;

using Core;

using ca.melvario.analytics;

using VALBEVIK;

using I2.Loc;


using UnityEngine.Purchasing;

using System.Linq;

using DB;

using DG.Tweening;

using Object = UnityEngine.Object;

public partial class StartSceneManager : MonoBehaviour
{
    /// <summary>
    /// Quality level index treated as the high tier. Any other level reported by
    /// QualitySettings.GetQualityLevel gets the low-tier resolution, framerate and anti-aliasing.
    /// </summary>
    public const int HIGH_QUALITY_LEVEL = 1;
    /// <summary>
    /// User key whose presence makes Start release the cached streaming bundle bytes instead of
    /// finishing the streaming preload.
    /// </summary>
    public const int INTRO_BATTLE_KEY = 151;
    /// <summary>
    /// Property ids looked up through GSProperties.ByIdAsInt in ApplyQualitySettings; each string
    /// must match the id GSProperties holds exactly.
    /// </summary>
    public const string HIGH_QUALITY_TARGET_FRAMERATE = "high quality target framerate";
    public const string LOW_QUALITY_TARGET_FRAMERATE = "low quality target framerate";
    public const string HIGH_QUALITY_ANTI_ALIASING = "high quality anti aliasing";
    public const string LOW_QUALITY_ANTI_ALIASING = "low quality anti aliasing";

    /// <summary>
    /// Callback that Start passes to EndpointManager.Initialize. It copies the fetched endpoints
    /// into the static Settings, picks the game mode from the environment string, and pushes the
    /// values to both analytics systems. Start checks Settings.serverAddress afterwards, so an
    /// endpoints object with an empty gameServer stops the boot.
    /// </summary>
    public static void InitializeFromEndpoints(string url, EndpointsObject endpointsObj)
	{
		Settings.serverAddress = endpointsObj.gameServer;
		Settings.assetBundleAddress = endpointsObj.assetBundleLocation;
		Settings.jsonAddress = endpointsObj.jsonLocation;
        Settings.enviroment = endpointsObj.enviroment;

        Debug.Log("::::::::::::::::::::: endpoint settings :::::::::::::::::::::");
		Debug.Log(Settings.serverAddress);
		Debug.Log(Settings.assetBundleAddress);
		Debug.Log(Settings.jsonAddress);
        Debug.Log(Settings.enviroment);
        Debug.Log("::::::::::::::::::::::::::::::::::::::::::::::::::::::::::");

        // Dev is the fallback. Any environment other than release, stable or rc, including null,
        // leaves mode at Dev, because a C# string switch with no matching case runs nothing.
        BlitzPlayerPrefs.GameMode mode = BlitzPlayerPrefs.GameMode.Dev;

        switch (Settings.enviroment)
        {
            case "release":
                mode = BlitzPlayerPrefs.GameMode.Release;
                break;
            case "stable":
                mode = BlitzPlayerPrefs.GameMode.Stable;
                break;
            case "rc":
                mode = BlitzPlayerPrefs.GameMode.RC;
                break;
        }

        BlitzPlayerPrefs.setupGameMode(mode);

        Analytics.Instance.UpdateCommonAttribute("environment", Settings.enviroment);
        Analytics.Instance.UpdateCommonAttribute("game_server", Settings.serverAddress);
        Analytics.Instance.UpdateCommonAttribute("assetbundle", Settings.assetBundleAddress);

        AnalyticsManager.Instance.SetUrl(endpointsObj.analyticsServer);
        AnalyticsManager.Instance.DoEndpoints(url, Settings.assetBundleAddress, Settings.serverAddress, Settings.jsonAddress, Settings.enviroment);
    }

    /// <summary>
    /// Lowers the render resolution only when the native screen has more pixels than the tier's
    /// 16:9 base (1280x720 on low, 1920x1080 on high). It widens or heightens that base so the
    /// aspect ratio matches the screen. Screens at or under the base pixel count keep their native
    /// resolution.
    /// </summary>
    private void SetResolution()
    {
        int width = 1280;
        int height = 720;
        if(QualitySettings.GetQualityLevel() == HIGH_QUALITY_LEVEL)
        {
            width = 1920;
            height = 1080;
        }
        Debug.Log("TESTEST Mem: " + SystemInfo.graphicsMemorySize + " Level: " + SystemInfo.graphicsShaderLevel);

        // Compares pixel counts, not width and height separately, so a screen that is narrower but
        // taller than the base can still be resized.
        if (Screen.width * Screen.height > width * height)
        {
            float aspect = (float) Screen.width / (float) Screen.height;
            if (!Mathf.Approximately(aspect, Util.ASPECT_16_9))
            {
                if (aspect > Util.ASPECT_16_9)
                {
                    // Super wide screen, need to stretch width
                    aspect /= Util.ASPECT_16_9;
                    // Worked example, if ASPECT_16_9 holds 16/9: a 2960x1440 screen on the high
                    // tier has aspect 2.056, and dividing by 1.778 gives 1.156. Then 1.156 * 1920
                    // rounds up to 2220, so the target becomes 2220x1080.
                    width = Mathf.CeilToInt(aspect * width);
                    Debug.Log("QualityManager: Stretching horizontally");
                }
                else
                {
                    // Need to stretch height
                    aspect /= Util.ASPECT_16_9;
                    // Dividing by a ratio below 1 grows the height. For a 2048x1536 (4:3) screen
                    // on the low tier, 1.333 / 1.778 = 0.75 and 720 / 0.75 = 960, so the target is
                    // about 1280x960.
                    height = Mathf.CeilToInt(1 / aspect * height);
                    Debug.Log("QualityManager: Stretching vertically");
                }
            }

            Debug.Log("QualityManager: Setting resolution to " + width + "x" + height
                + ", native " + Screen.width + "x" + Screen.height);

            // Fullscreen is forced on every resize this method makes.
            Screen.SetResolution(width, height, true);
        }
    }

    /// <summary>
    /// Sets the quality level chosen by GSQuality, reads framerate and anti-aliasing values for
    /// both tiers from GSProperties, and applies the pair matching the level. It runs near the end
    /// of DoRequiredDownloads, so these properties are read only after the required bundles have
    /// finished loading.
    /// </summary>
    private void ApplyQualitySettings()
    {
        string deviceInfo;
        // deviceInfo is only logged below; the level returned here decides the tier branch that
        // follows.
        QualitySettings.SetQualityLevel(GSQuality.GetDeviceQuality(out deviceInfo));
        int highQualityFramerate = GSProperties.ByIdAsInt(HIGH_QUALITY_TARGET_FRAMERATE);
        int lowQualityFramerate = GSProperties.ByIdAsInt(LOW_QUALITY_TARGET_FRAMERATE);
        int highQualityAntiAliasing = GSProperties.ByIdAsInt(HIGH_QUALITY_ANTI_ALIASING);
        int lowQualityAntiAliasing = GSProperties.ByIdAsInt(LOW_QUALITY_ANTI_ALIASING);
        if (QualitySettings.GetQualityLevel() == HIGH_QUALITY_LEVEL)
        {
            // High quality device
            Application.targetFrameRate = highQualityFramerate;
            QualitySettings.antiAliasing = highQualityAntiAliasing;
        }
        else
        {
            // Low quality device
            Application.targetFrameRate = lowQualityFramerate;
            QualitySettings.antiAliasing = lowQualityAntiAliasing;
        }

        // The resolution depends on the quality level, so this call must come after
        // SetQualityLevel.
        SetResolution();

        Debug.Log("StartSceneManager.Start: " +
                    "Set quality level to " + QualitySettings.GetQualityLevel() + ".\n" +
                    deviceInfo +
                    "\n" +
                    "Model Name: \"" + SystemInfo.deviceModel + "\"\n" +
                    "GPU Name: \"" + SystemInfo.graphicsDeviceName + "\""
        );
    }

    /// <summary>
    /// Unity runs this coroutine as the scene's Start. A logged-in session goes straight into
    /// gameplay setup and waits on the required downloads. Otherwise the coroutine fetches
    /// endpoints if they are missing, runs the initial downloads, and loads the next scene.
    /// </summary>
    private IEnumerator Start()
	{
        // Single-frame yields let the scene finish loading its first frame before the boot work
        // begins.
        yield return null;

        Debug.LogWarning("StartScene scene loaded");

        yield return null;

        if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // Set only on iOS players; this variable makes Mono's XmlSerializer use reflection
            // instead of generated code, as AOT platforms commonly require.
            Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
        }

        Input.multiTouchEnabled = false;

        if (LoginManager.loggedIn)
        {
            // Players who already hold the intro battle key no longer need the preloaded streaming
            // bytes, so these are released. Other players wait for the streaming preload to
            // finish.
            if (BlitzHelper.currentUser.HasKey(INTRO_BATTLE_KEY))
            {
                StreamingBundlesManager.Instance.UnloadStreamingBundleBytes(null);
            }
            else
            {
                yield return StartCoroutine(FinishPreloadingStreamingAssets());
            }

            // The static task and flag make sure a new task is created only when none is running
            // and the work is not yet done. RestartGame clears both, so a later boot downloads
            // again.
            if (s_RequiredDownloadsTask == null && !s_RequiredDownloadsDone)
            {
                s_RequiredDownloadsTask = TaskManager.Instance.CreateTask(DoRequiredDownloads());
                s_RequiredDownloadsTask.Start();
            }

            bool introTutorialSpawned = false;
            Instantiate(this.introTutorialPrefab);
            introTutorialSpawned = true;

            // Dev start path. A new-user flag of 1 with the intro skipped (doIntro 0) grants the
            // experience for level 5 and the win keys of every battle whose mapID is 2000.
            if (PlayerPrefs.HasKey("devStart_newUser") && PlayerPrefs.GetInt("devStart_newUser") == 1
                && PlayerPrefs.HasKey("devStart_doIntro") && PlayerPrefs.GetInt("devStart_doIntro") == 0)
            {
                ServerManager.Instance.SendMSG_giveUserExp(AccountLevelDB.ExpToLevel(5));
                List<int> winKeys = new List<int>();
                foreach (BattleDB.BattleDBItem battle in BattleDB.GetAllBattles().Values)
                {
                    if (battle.mapID == 2000)
                    {
                        winKeys.Add(battle.winKey);
                    }
                }
                // The add-keys message is sent only when at least one battle matched.
                if (winKeys.Count > 0)
                {
                    ServerManager.Instance.SendMSG_addKeys(winKeys.ToArray(), true);
                }
            }

            // Skipping the intro also marks the tutorial completed, unless the user already holds
            // the first tutorial-end key.
            if (PlayerPrefs.HasKey("devStart_doIntro") && PlayerPrefs.GetInt("devStart_doIntro") == 0
                && !BlitzHelper.currentUser.keys.ContainsKey(IntroTutorialManager.KEY_TUTORIAL_END_1))
            {
                TutorialProgressManager.tutorialCompleted();
            }

            // Waits frame by frame until achievement progress reports loaded; this wait has no
            // timeout.
            AchievementManager.Instance.LoadPlayerAchievementProgress();
            while (!AchievementManager.Instance.IsPlayerProgressLoaded())
            {
                yield return null;
            }

            // The required-download task runs on its own. This waits for its done flag, which
            // DoRequiredDownloads sets as its last step.
            if (!s_RequiredDownloadsDone)
            {
                Debug.LogWarning("<color=maroon>Wait for required downloads</color>");
                yield return new WaitUntil(() => s_RequiredDownloadsDone);
            }

            float iapTimeLeft = 1f;
            Debug.Log("Initializing IAPPurchaser");
            // The wait for IAP initialization is bounded by a time budget, so a purchaser that
            // never initializes does not block boot.
            if (IAPPurchaser.Instance != null)
            {
                while (!IAPPurchaser.Instance.IsInitialized() && iapTimeLeft > 0f)
                {
                    iapTimeLeft -= Time.unscaledDeltaTime;
                    if (iapTimeLeft <= 0f)
                    {
                        Debug.LogWarning("IAPPurchaser failed to initialize within 2 seconds");
                    }
                    yield return null;
                }
            }

            // Random background bundle downloads are allowed only once the final tutorial
            // checkpoint key is held. Otherwise OnTutorialEnd is subscribed to enable them and to
            // queue the held-back bundles later.
            int finalTutorialKey = GSProperties.ByIdAsInt("final tutorial checkpoint key");
            bool tutorialFinished = BlitzHelper.currentUser.HasKey(finalTutorialKey);
            Core.ABMs.SetRandomDownloadingAllowed(tutorialFinished);
            if (!tutorialFinished)
            {
                IntroTutorialManager.OnTutorialEnd += OnTutorialEnd;
            }

            ELog.startTimer("onceOffStuff");
            // doOnceOffStuff runs only while startSceneRan is false; RestartGame clears the flag
            // so it runs again after a restart.
            if (!BlitzHelper.startSceneRan)
            {
                yield return StartCoroutine(doOnceOffStuff());
            }
            ELog.endTimer("onceOffStuff");

            Resources.UnloadUnusedAssets();
            // The flag is set only after the once-off work, so a pass stopped before this point
            // repeats that work next time.
            BlitzHelper.startSceneRan = true;
            CDM.Start();
            LoadingManager.Instance.MarkPartialProgress(0.6f);

            Debug.Log("HI SAM");
            Debug.Log("GDPR: Starting");
            CMPGDPRUtils.Initialize();
            // In enforced countries the dialog is shown, and the coroutine parks on
            // m_WaitingOnGDPR until onGDPRAgree clears it. Agreement is then rechecked, so the
            // dialog repeats until the policy updates are agreed.
            if (CMPGDPRUtils.Instance.checkIsGDPREnforcedCountry())
            {
                Debug.Log("GDPR: IN CORRECT COUNTRY");
                Debug.Log("CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates(): " + CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates());
                bool gdprAgreed = CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates();
                while (!gdprAgreed)
                {
                    Debug.Log("GDPR agreed: " + gdprAgreed);
                    CMPGDPRUtils.Instance.showGDPRDialog(gameObject.name);
                    m_WaitingOnGDPR = true;
                    while (m_WaitingOnGDPR)
                    {
                        yield return null;
                    }
                    gdprAgreed = CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates();
                }
            }

            NotificationManager.Instance.Init();
            if (!introTutorialSpawned)
            {
                ELog.startTimer("villageLoad");
                PostBattleClearManager.Instance.EnterVillageFirstTime();
            }

            yield return null;
        }
        else
        {
            // Not logged in and no server address yet: a persistent loading manager is created if
            // none exists, and the endpoints are fetched through InitializeFromEndpoints. If the
            // address is still empty afterwards, the coroutine ends here.
            if (string.IsNullOrEmpty(Settings.serverAddress)) 
            { 
                // show spinner while waiting for server manager
                LoadingManager existingLoadingManager = FindObjectOfType<LoadingManager>();
                if (existingLoadingManager == null)
                {
                    GameObject go = (GameObject)Instantiate(this.loadingManager);
                    // DontDestroyOnLoad keeps the spinner alive across the scene loads at the end
                    // of this branch.
                    DontDestroyOnLoad(go);
                }
                LoadingManager.Instance.ApproachProgress(.6f, 50.0f);

                yield return null;

                // The endpoint fetch starts only after any fade on the loading manager has
                // finished.
                while (LoadingManager.Instance.isFading)
                {
                    yield return null;
                }

                yield return null;

                yield return EndpointManager.Instance.Initialize(InitializeFromEndpoints);

                yield return null;

                if (string.IsNullOrEmpty(Settings.serverAddress))
                {
                    yield break;
                }

                yield return null;
            }

            bool userCheckinNeeded = true;

            if (userCheckinNeeded && !SocialManager.Instance.userCheckinDone)
            {
                // Until the social account check is done, control passes to the SocialAccountCheck
                // scene and this pass ends.
                SceneManager.LoadScene("SocialAccountCheck");
                yield break;
            }

            // The flag is written only when absent, so an existing value is kept.
            if (!PlayerPrefs.HasKey("devStart_newUser"))
            {
                PlayerPrefs.SetInt("devStart_newUser", 1);
            }

            BlitzHelper.internalVersion = this.settings.internalGameVersion.ToString();

            LoadingManager.Instance.ShowBigLoad();

            yield return null;

            yield return null;

            // The settings-scene choice is captured here, before the downloads start, and it
            // decides the branch taken after them.
            loadSettingsScene = Settings.loadCustomSettingsScene;
            readyToPlay = false;

            yield return null;

            // Both the initial bundle downloads and the streaming preload must finish before any
            // next scene is loaded.
            yield return DoInitialDownloadsAndStreamingAssets();

            // With autoLoadDemoBattle set, no scene is loaded here and readyToPlay is raised
            // instead. Otherwise the custom settings scene, after a half-second pause, takes
            // precedence over the login scene.
            if (autoLoadDemoBattle == true)
            {
                readyToPlay = true;
            }else if (loadSettingsScene == true)
            {
                yield return new WaitForSeconds(0.5f);
                SceneManager.LoadScene("CustomSettings");
            }
            else
            {
                SceneManager.LoadScene("LoginScene");
            }
        }
    }

    /// <summary>
    /// Reply handler for the GDPR dialog. The value of isAgreed is only logged; after this clears
    /// the wait flag, Start rereads the agreement from CMPGDPRUtils.
    /// </summary>
    public void onGDPRAgree(string isAgreed)
    {
        Debug.LogWarning("GDPR: " + isAgreed);

        m_WaitingOnGDPR = false;
    }

    /// <summary>
    /// Returns the existing menus ABM or creates one at the address. The env and char helpers below
    /// follow the same pattern, so DoInitialDownloads and DoRequiredDownloads can both call them
    /// without creating duplicates.
    /// </summary>
    private Core.ABM GetOrCreateMenusABM(string address)
    {
        if (MenusABM.Exists())
        {
            return MenusABM.Get();
        }
        else
        {
            return MenusABM.Create(address);
        }
    }

    private Core.ABM GetOrCreateEnvABM(string address)
    {
        if (EnvABM.Exists())
        {
            return EnvABM.Get();
        }
        else
        {
            return EnvABM.Create(address);
        }
    }

    private Core.ABM GetOrCreateCharABM(string address)
    {
        if (CharABM.Exists())
        {
            return CharABM.Get();
        }
        else
        {
            return CharABM.Create(address);
        }
    }

    /// <summary>
    /// Starts the initial bundle downloads and the streaming preload as two parallel TaskManager
    /// tasks, logs each completion with the load time, and yields until both are complete.
    /// </summary>
    private IEnumerator DoInitialDownloadsAndStreamingAssets()
    {
        // Fire them all off
        TaskManager.Task downloads = TaskManager.Instance.CreateTask(DoInitialDownloads());
        TaskManager.Task streamingAssets = TaskManager.Instance.CreateTask(StartPreloadingStreamingAssets());

        downloads.Start(() => Debug.LogWarningFormat("<color=maroon>DOWNLOADS COMPLETE</color> {0}", LoadingManager.Instance.GetBigLoadTime()));
        streamingAssets.Start(() => Debug.LogWarningFormat("<color=maroon>PRELOAD COMPLETE</color> {0}", LoadingManager.Instance.GetBigLoadTime()));

        while (!downloads.Complete || !streamingAssets.Complete)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Fetches or creates the three ABMs and waits for them to initialize. It then loads the
    /// persistent menu bundles and the env and char base bundles while showing byte progress. Once
    /// those are done, it instantiates the audio and language sources from their bundles and waits
    /// for DMBundleUtil to report initialized.
    /// </summary>
    private IEnumerator DoInitialDownloads()
    {
        Debug.LogFormat("<color=maroon>StartSceneManager.DoInitialDownloads() Initialize ABMs {0}</color>", LoadingManager.Instance.GetBigLoadTime().ToString());

        Core.ABM menusABM = GetOrCreateMenusABM(Settings.assetBundleAddress);
        Core.ABM envABM = GetOrCreateEnvABM(Settings.assetBundleAddress);
        Core.ABM charABM = GetOrCreateCharABM(Settings.assetBundleAddress);

        while (!Core.ABMs.Initialized())
        {
            yield return null;
        }

        Debug.LogFormat("<color=maroon>StartSceneManager.DoInitialDownloads() Start downloading required bundles {0}</color>", LoadingManager.Instance.GetBigLoadTime().ToString());
        List<string> persistentMenuBundles = new List<string>
        {
            "audiosource",
            "languagesource",
            "bindata"
            };
        // The database bundle is skipped only in the editor when the menus ABM is in simulation
        // mode; player builds always add it.
        if (!Application.isEditor || !Core.ABMs.Get(DMBundleUtil.ABM_MENUS).IsSimulationMode()) // don't download database bundle if in simulation mode
        {
            persistentMenuBundles.Add(DMBundleUtil.ABM_MENUS_BUNDLE);
        }
        BundleListHandle menuBundleList = menusABM.LoadBundleList(persistentMenuBundles, true);
        BundleListHandle envBundleList = envABM.LoadBundleList(new List<string> { DMBundleUtil.ABM_ENV_BUNDLE }, true);
        BundleListHandle charBundleList = charABM.LoadBundleList(new List<string> { DMBundleUtil.ABM_CHAR_BUNDLE }, true);
        // This single bundle load is not part of the lists checked by the wait below, so it may
        // still be loading when this coroutine finishes.
        charABM.LoadBundle("shardofwhispers_bundle", false, false);

        LoadingManager.Instance.SetDownloadingTextActive(true);
        while (!menuBundleList.IsDone() || !envBundleList.IsDone() || !charBundleList.IsDone())
        {
            long bytes = 0;
            long total = 0;
            Core.ABMs.GetBytes(ref bytes, ref total);
            // A total of zero means no byte counts are available yet, so the text is hidden rather
            // than showing 0 of 0.
            if (total == 0)
            {
                LoadingManager.Instance.SetDownloadingTextActive(false);
            }
            else
            {
                LoadingManager.Instance.SetDownloadedBytesText(bytes, total);
            }
            yield return null;
        }
        LoadingManager.Instance.SetDownloadingTextActive(false);

        // Both assets come from bundles in persistentMenuBundles, which the wait above has already
        // completed.
        LoadedAudioSource(menusABM.LoadAsset<GameObject>("audiosource", "MasterAudio"));
        LoadedLanguageSource(menusABM.LoadAsset<GameObject>("languagesource", "LanguageSourceMain"));

        // This just starts the downloading and says the ABMs are initialized.
        // We shouldn't be able to use any bundles until this util says its initialized
        DMBundleUtil.Initialize();

        while (!DMBundleUtil.IsInitialized())
        {
            yield return null;
        }
        Debug.LogFormat("<color=maroon>StartSceneManager.DoInitialDownloads() Complete {0}</color>", LoadingManager.Instance.GetBigLoadTime().ToString());
        yield break;
    }

    // Start any streaming downloads without waiting for them
    private IEnumerator StartPreloadingStreamingAssets()
    {
        Debug.LogWarning("<color=maroon>Start preloading streaming assets</color>");
        // success stays null until the callback runs. WaitWhile polls HasValue each frame, so
        // either a true or a false result ends the wait, and the result is only logged.
        bool? success = null;
        StreamingBundlesManager.Instance.StartPreloadingStreamingAssetBundles(result => success = result);
        yield return new WaitWhile(() => !success.HasValue);
        Debug.LogFormat("<color=maroon>Started preloading streaming bundles with result: {0}</color>", success.Value);
    }

    // Cache the bytes for any already-downloaded bundles
    private IEnumerator FinishPreloadingStreamingAssets()
    {
        Debug.LogWarning("<color=maroon>Finish preloading streaming assets</color>");
        bool? success = null;
        // Progress is marked at 0.5 and eased toward 0.8 while the already-downloaded bundles are
        // cached.
        LoadingManager.Instance.MarkPartialProgress(0.5f);
        LoadingManager.Instance.ApproachProgress(0.8f, 5.0f);
        StreamingBundlesManager.Instance.FinishPreloadingStreamingAssetBundles(result => success = result);
        yield return new WaitWhile(() => !success.HasValue);
        Debug.LogFormat("<color=maroon>Finished preloading streaming bundles with result: {0}</color>", success.Value);
    }

    /// <summary>
    /// Loads everything Start needs before play and sets s_RequiredDownloadsDone at the end. After
    /// DMBundleUtil and the ABMs initialize, it sets per-ABM download slot counts from GSProperties
    /// and walks the sorted download queue. It then adds fixed intro, tutorial and battle bundles
    /// as required and village bundles as queued. It waits until no ABM reports loading before
    /// initializing ClassDB and applying quality settings.
    /// </summary>
    private IEnumerator DoRequiredDownloads()
    {
        DMBundleUtil.Initialize();

        while (!DMBundleUtil.IsInitialized())
        {
            yield return null;
        }

        Debug.Log(Str.Build("StartSceneManager.doBasicRequirements() Initialize menus ABM ", LoadingManager.Instance.GetBigLoadTime().ToString()));
        Core.ABM menusABM = GetOrCreateMenusABM(Settings.assetBundleAddress);
        Core.ABM envABM = GetOrCreateEnvABM(Settings.assetBundleAddress);
        Core.ABM charABM = GetOrCreateCharABM(Settings.assetBundleAddress);

        while (!Core.ABMs.Initialized())
        {
            yield return null;
        }

        Debug.Log(Str.Build("StartSceneManager.doBasicRequirements() Start downloading required bundles ", LoadingManager.Instance.GetBigLoadTime().ToString()));

        menusABM.SetDownloadSlotCount(GSProperties.ByIdAsInt("menus ABM download slots"));
        envABM.SetDownloadSlotCount(GSProperties.ByIdAsInt("env ABM download slots"));
        charABM.SetDownloadSlotCount(GSProperties.ByIdAsInt("chars ABM download slots"));

        List<GSDownloadQueue> sortedQueue = GSDownloadQueue.sortedDownloadQueue();
        int tutorialKey = GSProperties.ByIdAsInt("final tutorial checkpoint key");
        bool hasTutorialKey = BlitzHelper.currentUser.HasKey(tutorialKey);

        foreach (GSDownloadQueue download in sortedQueue)
        {
            // Entries whose directory names no existing ABM are logged and skipped, so one bad
            // entry does not stop the rest of the queue.
            if (download.directory == null || !Core.ABMs.Exists(download.directory))
            {
                Debug.LogError(Str.Build("StartSceneManager.doBasicRequirements: Download entry with id ", download.id, " has a null directory."));
                continue;
            }
            // Required entries always become required bundles. Other entries are queued now unless
            // they wait for the tutorial and the user lacks the final tutorial key; those are left
            // for OnTutorialEnd.
            if (download.required == true)
            {
                Core.ABMs.Get(download.directory).SetBundleRequired(download.assetbundle);
            }
            else if ((download.waitForTutorial == false) || hasTutorialKey)
            {
                Core.ABMs.Get(download.directory).AddBundleToDownloadQueue(download.assetbundle);
            }
        }

        menusABM.SetBundleRequired("intro_part02");
        menusABM.SetBundleRequired("tutorial");
        menusABM.SetBundleRequired("sprite_intro_tutorial_bundle");
        menusABM.SetBundlesRequired(BattleManager.REQUIRED_BUNDLE_LIST);
        menusABM.SetBundleRequired(BattleManager.BATTLE_SCENE_BUNDLE);

        menusABM.AddBundlesToDownloadQueue(VillageManager.REQUIRED_BUNDLE_LIST);
        menusABM.AddBundleToDownloadQueue(VillageManager.VILLAGE_SCENE_BUNDLE);
        menusABM.AddBundleToDownloadQueue(VillageManager.TUTORIAL_SCENE_BUNDLE);
        menusABM.AddBundleToDownloadQueue(VillageManager.MENUS_SCENE_BUNDLE);

        while (menusABM.IsLoading() || envABM.IsLoading() || charABM.IsLoading())
        {
            yield return null;
        }

        Debug.Log(Str.Build("StartSceneManager.doBasicRequirements() Required bundles downloaded ", LoadingManager.Instance.GetBigLoadTime().ToString()));

        yield return null;

        ClassDB.init();

        yield return null;

        ApplyQualitySettings();
            
        Debug.Log(Str.Build("StartSceneManager.doBasicRequirements() Done ", LoadingManager.Instance.GetBigLoadTime().ToString()));
        // The done flag is set before the task reference is cleared. Start's WaitUntil resumes on
        // this flag, and Start creates a new task only while the flag is false.
        s_RequiredDownloadsDone = true;
        s_RequiredDownloadsTask = null;
    }

    /// <summary>
    /// Instantiates the audio prefab from its bundle and keeps it across scene loads; a null asset
    /// is only logged.
    /// </summary>
    public static void LoadedAudioSource(GameObject asset)
    {
        
        if (asset == null)
        {
            Debug.LogError("Audio Source could not be loaded from asset bundle!");
        }
        else
        {
            GameObject go = (GameObject)Instantiate(asset);
            DontDestroyOnLoad(go);
            Debug.Log("Successfully loaded " + asset.name);
        }
    }

    /// <summary>
    /// Replaces every registered localization source with the LanguageSource component on the
    /// bundled prefab, refreshes the sources, and sets postIntroSourceLoaded. The prefab itself is
    /// not instantiated; its component is used directly.
    /// </summary>
    public static void LoadedLanguageSource(GameObject asset)
    {
        if (asset == null)
        {
            Debug.LogError("Language Source could not be loaded from asset bundle!");
        }
        else
        {
            LanguageSource langSource = asset.GetComponent<LanguageSource>();
            if (langSource != null)
            {
                // clear language sources
                for (int i = 0; i < LocalizationManager.Sources.Count; ++i)
                {

                    // Each removal shortens Sources, and the decrement brings i back so the next
                    // pass removes index 0 again, until the list is empty.
                    LocalizationManager.RemoveSource(LocalizationManager.Sources[i]);
                    --i;
                }

                LocalizationManager.AddSource(langSource);

                LocalizationManager.UpdateSources();
                LocalizationManager.postIntroSourceLoaded = true;
                Debug.Log("Successfully loaded " + asset.name);
            }
            else
            {
                Debug.LogError("No language source on bundled asset " + asset.name + ".");
            }
        }
    }

    /// <summary>
    /// Initializes DOTween and the battle, crafting and story databases. If D.dcm is null it sets
    /// up this scene's debug canvas; otherwise it destroys that canvas object.
    /// </summary>
    private IEnumerator doOnceOffStuff()
    {
        DOTween.Init();

        if (D.dcm == null)
        {
            debugCanvas.init();

            D.LogToScreen("debug box initialized");
        }
        else
        {
            Destroy(this.debugCanvas.gameObject.gameObject);
        }

        BattleDB.init();

        CraftingDB.init();

        StoryDB.Init();

        yield return null;
    }

    /// <summary>
    /// Returns a fixed JSON object keyed "0", "1" and "2", each holding an array of enemy entries
    /// with name, classID, maxHP, speed, skillIDs and isBoss. The single entry under "2" is the
    /// only one with isBoss true.
    /// </summary>
    public string getEnemyPreset()
    {
        return "{\"0\":[{\"name\":\"Blob\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Blob 2\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Crab\",\"classID\":2,\"maxHP\":25,\"speed\":10,\"skillIDs\":[4],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}],\"1\":[{\"name\":\"Blob\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Evil Barb\",\"classID\":5,\"maxHP\":35,\"speed\":10,\"skillIDs\":[5],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Crab\",\"classID\":2,\"maxHP\":20,\"speed\":10,\"skillIDs\":[4],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}],\"2\":[{\"name\":\"Sand Golem\",\"classID\":13,\"maxHP\":80,\"speed\":10,\"skillIDs\":[1],\"id\":0,\"passiveIDs\":[],\"isBoss\":true}]}";
    }

    /// <summary>
    /// Returns a fixed JSON array of three hero entries in the same field layout as getEnemyPreset.
    /// </summary>
    public string getHeroPreset()
    {
        return "[{\"name\":\"Bear\",\"classID\":10,\"maxHP\":100,\"speed\":10,\"skillIDs\":[10,11],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Ivy Druid\",\"classID\":3,\"maxHP\":100,\"speed\":10,\"skillIDs\":[12,14],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Barbarian\",\"classID\":1,\"maxHP\":100,\"speed\":10,\"skillIDs\":[9,2],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}]";
    }

    /// <summary>
    /// Tears the session down so the boot sequence can run again from scratch. Work is stopped
    /// first (CDM, the required-download task, every MonoBehaviour coroutine) so nothing still
    /// running resumes against half-reset state. Then static flags, Settings, databases and
    /// singletons are reset, most scene objects are destroyed, and a _restartHelper object is
    /// created.
    /// </summary>
    public static void RestartGame()
    {
        Debug.Log("-------------RESETTING THE GAME-------------");

        GameStateManager.Reset();

        // Stop any running attempts at required downloads
        CDM.Stop();
        // Stopping and nulling the task, together with clearing s_RequiredDownloadsDone below,
        // lets the next Start create a fresh download task.
        if (s_RequiredDownloadsTask != null)
        {
            s_RequiredDownloadsTask.Stop();
            s_RequiredDownloadsTask = null;
        }

        // stop any Coroutines put MonoBehaviours in a weird state
        MonoBehaviour[] scripts = Object.FindObjectsOfType<MonoBehaviour>();
        foreach( MonoBehaviour script in scripts)
        {
            script.StopAllCoroutines();
        }


        LoginManager.loggedIn = false;

        BlitzHelper.startSceneRan = false;
        BlitzHelper.currentUser = null;
        s_RequiredDownloadsDone = false;

        ServerManager.Instance.ClearData();

        // Nulling the addresses makes the next not-logged-in Start fetch the endpoints again, and
        // the language returns to EN.
        Settings.assetBundleAddress = null;
        Settings.jsonAddress = null;
        Settings.language = "EN";
        Settings.loadCustomSettingsScene = false;
        Settings.serverAddress = null;

        DOTween.KillAll(true);
        DOTween.Clear(true);

        IntroTutorialManager.checkpointsCleared = 0;
        DBTimeHelper.initialized = false;

        LocalizationManager.postIntroSourceLoaded = false;

        Core.ABMs.Reset();
        StreamingBundlesManager.Instance.Restart();
        AccountLevelDB.Reset();
        AwakenDB.Reset();
        BattleDB.Reset();
        ClassDB.Reset();
        CraftingDB.Reset();
        FriendshipDB.Reset();
        GoldMineDB.Reset();
        ItemDB.Reset();
        LocTextDB.Reset();
        NewUserKeyDB.Reset();
        PetDB.Reset();
        PvpDB.Reset();
        QuestDB.Reset();
        ResetTimeDB.Reset();
        SideQuestDB.Reset();
        StaminaDB.Reset();
        StoreDB.Reset();
        StoryAvatarDB.Reset();
        StoryDB.Reset();
        DBTimeHelper.Reset();

        GSStaticDataManager.Reset();

        BattleInitData.Reset();
        BattleOverData.Clear();
        QuestManager.Instance.ClearDamageData();

        // Every scene Singleton is reset before its GameObject is destroyed. SocialManager is
        // reset separately through its non-MonoBehaviour singleton accessor.
        Singleton[] singletons = Object.FindObjectsOfType<Singleton>();
        foreach (Singleton singleton in singletons)
        {
            singleton.Reset();
        }

        SingletonWithoutMonoBehaviour<SocialManager>.Instance.Reset();

        List<GameObject> destroyed = new List<GameObject>();
        List<GameObject> singletonObjs = new List<GameObject>();
        GameObject[] gobjs = Object.FindObjectsOfType<GameObject>();
        // Objects carrying any of the listed components, or named Unity IAP or IAPUtil, survive
        // the restart. Every other object is collected into one of the two destroy lists.
        foreach (GameObject go in gobjs)
        {
            if (go.GetComponent<ELog>() != null) { continue; }
            if (go.GetComponent<Pushwoosh>() != null) { continue; }
            if (go.GetComponent<PushNotificationsIOS>() != null) { continue; }
            if (go.GetComponent<PushNotificationsAndroid>() != null) { continue; } 
            if (go.GetComponent<IAPPurchaser>() != null) { continue; } 
            if (go.GetComponent<Analytics_TALDAVIO>() != null) { continue; } 
            if (go.GetComponent<PriviFenManager>() != null) { continue; } 
            if (go.GetComponent<PriviFenSDKUtils>() != null) { continue; } 
            if (go.GetComponent<ShopPurchaseManager>() != null) { continue; } 
            if (go.GetComponent<Core.ABM>() != null) { continue; } // ABMs are just handles to managed stuff we want to keep
            if (String.Equals(go.name, "Unity IAP")) { continue; } 
            if (String.Equals(go.name, "IAPUtil"))
            {
                continue;
            }
            // Objects with a Singleton component are destroyed in a second pass, after all other
            // objects.
            if (go.GetComponent<Singleton>())
            {
                singletonObjs.Add(go);
            }
            else
            {
                destroyed.Add(go);
            }
        }
        foreach(GameObject go in destroyed)
        {
            try
            {
                // Exceptions from Destroy are caught and ignored, so one failure does not stop the
                // rest of the teardown.
                Object.Destroy(go);
            }
            catch { }
        }

        foreach(GameObject go in singletonObjs)
        {
            try
            {
                Object.Destroy(go);
            }
            catch { }
        }

        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        // Created after the sweep, so it is in neither destroy list; it is the only object this
        // method creates.
        GameObject kill = new GameObject("_restartHelper");
        kill.AddComponent<StartSceneReloadHelper>();
    }


    /// <summary>
    /// Subscribed by Start while the final tutorial key is missing. For a non-conditional tutorial
    /// it unsubscribes itself, enables random downloads and queues every entry marked
    /// waitForTutorial. For a conditional tutorial it stays subscribed and does nothing.
    /// </summary>
    private static void OnTutorialEnd()
    {
        if (!IntroTutorialManager.isConditionalTutorial) // go back to village will handle it otherwise
        {
            IntroTutorialManager.OnTutorialEnd -= OnTutorialEnd;
            Core.ABMs.SetRandomDownloadingAllowed(true);

            List<GSDownloadQueue> sortedQueue = GSDownloadQueue.sortedDownloadQueue();

            foreach (GSDownloadQueue download in sortedQueue)
            {
                if (download.directory == null || !Core.ABMs.Exists(download.directory))
                {
                    Debug.LogError(Str.Build("StartSceneManager.doBasicRequirements: Download entry with id ", download.id, " has a null directory."));
                    continue;
                }
                if (download.waitForTutorial == true)
                {
                    Core.ABMs.Get(download.directory).AddBundleToDownloadQueue(download.assetbundle);
                }
            }
        }
    }
}
