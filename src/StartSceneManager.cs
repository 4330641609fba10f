/*
 * Drives the game's boot sequence from the start scene. Start is the entry coroutine. On a fresh
 * launch it resolves server endpoints through InitializeFromEndpoints, runs DoInitialDownloads
 * alongside StartPreloadingStreamingAssets, then hands off to a social-check, login or custom
 * settings scene. Once the user is logged in, it finishes the streaming preload, waits for the
 * DoRequiredDownloads task (which also applies quality settings), and brings up tutorial,
 * achievement, purchasing, consent and notification services. The static s_RequiredDownloadsTask
 * and s_RequiredDownloadsDone fields, BlitzHelper.startSceneRan and Settings carry state across
 * scene loads, and RestartGame clears all of it so the sequence can run again.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using System.IO;
using Core;
using System.Text;
using I2.Loc;
using DG.Tweening;
using UnityEngine.SceneManagement;
using DB;
using ca.melvario.analytics;
using VALBEVIK;

public partial class StartSceneManager : MonoBehaviour
{
	/// <summary>
	/// Quality level index treated as high quality; every other level takes the low-quality
	/// framerate, anti-aliasing and base resolution.
	/// </summary>
	public const int HIGH_QUALITY_LEVEL = 1;
	/// <summary>
	/// User key checked on the logged-in path of Start: a user who already holds it has the
	/// streaming bundle bytes unloaded instead of waiting for the preload to finish.
	/// </summary>
	public static readonly int INTRO_BATTLE_KEY = 151;
	/// <summary>
	/// Ids read through GSProperties.ByIdAsInt in ApplyQualitySettings; the current quality level
	/// picks one framerate and one anti-aliasing value from these four.
	/// </summary>
	private static readonly string HIGH_QUALITY_TARGET_FRAMERATE = "high quality target framerate";
	private static readonly string LOW_QUALITY_TARGET_FRAMERATE = "low quality target framerate";
	private static readonly string HIGH_QUALITY_ANTI_ALIASING = "high quality anti aliasing";
	private static readonly string LOW_QUALITY_ANTI_ALIASING = "low quality anti aliasing";

	/// <summary>
	/// Callback handed to EndpointManager.Initialize in Start. It copies the fetched addresses into
	/// the static Settings, which Start then tests to see whether endpoint setup worked. It maps
	/// the environment string onto a player-prefs game mode and tags analytics with the same
	/// values.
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

		// Dev is the fallback: any environment string other than release, stable or rc, including
		// null, matches no case and leaves the mode at Dev.
		BlitzPlayerPrefs.GameMode gameMode = BlitzPlayerPrefs.GameMode.Dev;
		
		switch (Settings.enviroment) 
		{
			case "release":
				gameMode = BlitzPlayerPrefs.GameMode.Release;
				break;
			case "stable":
				gameMode = BlitzPlayerPrefs.GameMode.Stable;
				break;
			case "rc":
				gameMode = BlitzPlayerPrefs.GameMode.RC;
				break;
		}

		BlitzPlayerPrefs.setupGameMode(gameMode);
		
		Analytics.Instance.UpdateCommonAttribute ("environment", Settings.enviroment);
		Analytics.Instance.UpdateCommonAttribute ("game_server", Settings.serverAddress);
		Analytics.Instance.UpdateCommonAttribute ("assetbundle", Settings.assetBundleAddress);
		AnalyticsManager.Instance.SetUrl (endpointsObj.analyticsServer);
		AnalyticsManager.Instance.DoEndpoints(url, Settings.assetBundleAddress, Settings.serverAddress, Settings.jsonAddress, Settings.enviroment);
	}
	/// <summary>
	/// Lowers the render resolution on screens with more pixels than the quality level's base size,
	/// growing one side of the base to keep the device's aspect ratio. Screens at or below the base
	/// pixel count are left untouched.
	/// </summary>
	void SetResolution()
	{
		// Base size is 1280x720, or 1920x1080 when the quality level is HIGH_QUALITY_LEVEL.
		int width = 1280;
		int height = 720;
		
		if (QualitySettings.GetQualityLevel () == HIGH_QUALITY_LEVEL)
		{
			width = 1920;
			height = 1080;
		}

		Debug.Log ("TESTEST Mem: " + SystemInfo.graphicsMemorySize + " Level: " + SystemInfo.graphicsShaderLevel);
		
		// Compares total pixel counts, not each side, so a 1600x600 screen (960,000 pixels)
		// exceeds 1280x720 (921,600 pixels) and is resized even though it is shorter.
		if (Screen.width * Screen.height > width * height)
		{
			float aspect = (float) Screen.width / Screen.height;
			
			// Screens at exactly 16:9 keep the base size; any other shape grows one side of the
			// base.
			if (Mathf.Approximately (aspect, Util.ASPECT_16_9) == false)
			{
				// Example, if ASPECT_16_9 is 16/9: a 2960x1440 screen at low quality has aspect
				// 2.056 and ratio 1.156, so the width becomes about 1480 and the target is
				// 1480x720. A 2048x1536 screen has ratio 0.75, so the height becomes 960 and the
				// target is 1280x960.
				if (aspect > Util.ASPECT_16_9)
				{
					//if the device is wider
					aspect /= Util.ASPECT_16_9;//this is a value greater than 1
					width = Mathf.CeilToInt (aspect * width);
					Debug.Log ("QualityManager: Stretching horizontally");
				}
				else
				{
					//if the device is narrower
					aspect /= Util.ASPECT_16_9;//this value is less than one
					height = Mathf.CeilToInt (1 / aspect * height);
					Debug.Log ("QualityManager: Stretching vertically");
				}
			}
			
			Debug.Log ("QualityManager: Setting resolution to " + width + "x" + height + ", native " + Screen.width + "x" + Screen.height);
			Screen.SetResolution (width, height, true);
		}
	}

	/// <summary>
	/// Picks the device's quality level, sets framerate and anti-aliasing from GSProperties for
	/// high or low quality, then resizes the screen. It is called from DoRequiredDownloads after
	/// the required bundles have loaded and ClassDB.init has run.
	/// </summary>
	void ApplyQualitySettings ()
	{
		string targetFramerateMethod;
		// GetDeviceQuality also reports through the out string how the level was chosen; that text
		// appears only in the log below.
		QualitySettings.SetQualityLevel (GSQuality.GetDeviceQuality (out targetFramerateMethod));

		int highQualityTargetFramerate = GSProperties.ByIdAsInt (HIGH_QUALITY_TARGET_FRAMERATE);
		int lowQualityTargetFramerate = GSProperties.ByIdAsInt (LOW_QUALITY_TARGET_FRAMERATE);
		int highQualityAntiAliasing = GSProperties.ByIdAsInt (HIGH_QUALITY_ANTI_ALIASING);
		int lowQualityAntiAliasing = GSProperties.ByIdAsInt (LOW_QUALITY_ANTI_ALIASING);

		if (QualitySettings.GetQualityLevel () == HIGH_QUALITY_LEVEL)
		{
			Application.targetFrameRate = highQualityTargetFramerate;
			QualitySettings.antiAliasing = highQualityAntiAliasing;
		}
		else
		{
			Application.targetFrameRate = lowQualityTargetFramerate;
			QualitySettings.antiAliasing = lowQualityAntiAliasing;
		}
		
		// Must follow SetQualityLevel, because SetResolution reads the quality level again to pick
		// its base size.
		SetResolution ();
		
		Debug.Log("StartSceneManager.Start: Set quality level to " + QualitySettings.GetQualityLevel() + ".\n" + targetFramerateMethod + "\nModel Name: \"" + 
		          SystemInfo.deviceModel  + "\"\nGPU Name: \"" + SystemInfo.graphicsDeviceName + "\"");
	}

	/// <summary>
	/// Entry coroutine of the scene, with two paths keyed on LoginManager.loggedIn. Before login it
	/// prepares endpoints and initial data, then either loads another scene or ends. After login it
	/// completes loading and starts services, and each wait below holds the later steps until its
	/// condition is met.
	/// </summary>
	IEnumerator Start()
	{
		yield return null;
		Debug.LogWarning("StartScene scene loaded");
		yield return null;

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			// Fix TALDAVIO Serializer bug. Monitor and remove if/when unity corrects their bug.
			// https://issuetracker.unity3d.com/issues/system-dot-reflection-dot-emit-serializationinfo-family-exception-occurs-randomly-during-deserialization
			System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
		}

		Input.multiTouchEnabled = false;
		if(!LoginManager.loggedIn) {
		// An empty server address means endpoints have not been fetched yet, either on first
		// launch or after RestartGame cleared it.
		if(String.IsNullOrEmpty(Settings.serverAddress)) {
			
			LoadingManager loading = FindObjectOfType<LoadingManager>();
			// Creates the loading overlay if the scene has none and keeps it alive across the
			// scene loads that follow, since later steps call LoadingManager.Instance.
			if(loading == null) {
				var loadingManagerObject = Instantiate(loadingManager);
				DontDestroyOnLoad(loadingManagerObject);
			}

			// Starts the progress bar moving toward 0.6 and waits for any fade to finish before
			// endpoints are requested.
			LoadingManager.Instance.ApproachProgress(0.6f, 50);
			yield return null;
			while(LoadingManager.Instance.isFading) {
				yield return null;
			}
			yield return null;
			
			// EndpointManager calls InitializeFromEndpoints with the result, which fills
			// Settings.serverAddress.
			yield return Singleton<EndpointManager>.Instance.Initialize(InitializeFromEndpoints);
			yield return null;
			
			// If the address is still empty, no server was obtained, and the coroutine stops here
			// without loading another scene.
			if(String.IsNullOrEmpty(Settings.serverAddress)) {
				yield break;
			}

			yield return null;
		}

			//this assumes a SocialAccountCheck scene is added before the login scene in the App Build Settings menu
			bool useSocialAccountCheck = true; 
			// useSocialAccountCheck is a local constant, so the SocialAccountCheck scene is loaded
			// whenever SocialManager has not finished its user check-in.
			if(useSocialAccountCheck && !SocialManager.Instance.userCheckinDone) {
				SceneManager.LoadScene("SocialAccountCheck");
			}
			else {
				// Marks the device as a new user the first time only; the logged-in path reads
				// this flag together with devStart_doIntro.
				if (!PlayerPrefs.HasKey ("devStart_newUser"))
				{
					PlayerPrefs.SetInt ("devStart_newUser", 1);
				}
				BlitzHelper.internalVersion = settings.internalGameVersion.ToString ();
				m_buildNum = settings.buildNum;
				
				LoadingManager.Instance.ShowBigLoad (null, -1.0f, null, GameState.None, GameMode.None);
				yield return null;
				
				// Captures the custom-settings request before downloads start; the scene choice
				// below uses this captured value.
				loadSettingsScene = Settings.loadCustomSettingsScene;
				readyToPlay = false;
				yield return null;
				
				// Runs the initial bundle downloads and the streaming preload side by side and
				// resumes only when both are complete.
				yield return DoInitialDownloadsAndStreamingAssets();
				
				// When autoLoadDemoBattle is set, no scene is loaded: readyToPlay is raised and
				// the coroutine ends.
				if (autoLoadDemoBattle == true)
				{
					readyToPlay = true;
				}else{
				// Load Custom setting scene if requested.
					if(loadSettingsScene) {
						yield return new WaitForSeconds(0.5f);
						SceneManager.LoadScene ("CustomSettings");
					}
					else {
						SceneManager.LoadScene ("LoginScene");
					}
				}
			}
			yield break;
		} 
		else 
		{
			if (BlitzHelper.currentUser.HasKey(INTRO_BATTLE_KEY))
			{
				StreamingBundlesManager.Instance.UnloadStreamingBundleBytes(null);
			}
			else
			{
				yield return StartCoroutine(FinishPreloadingStreamingAssets());
			}
		}
		
		// Start required downloads and wait for it to complete.
		if (s_RequiredDownloadsTask == null && !s_RequiredDownloadsDone)
		{
			// The null-task and false-flag checks stop a second download task from starting when
			// the scene is re-entered, whether one is still running or has already finished;
			// RestartGame clears both. A failure to create or start the task is reported to
			// analytics and rethrown.
			try
			{
				s_RequiredDownloadsTask = TaskManager.Instance.CreateTask(DoRequiredDownloads());
				s_RequiredDownloadsTask.Start();
			}
			catch (Exception e)
			{
				AnalyticsManager.Instance.DoError("LOADING EXCEPTION A " + e.Message, e.StackTrace);
				throw e;
			}
		}

		bool tutorialPlayed = false;
		// I need to make sure the intro tutorial is loaded before loading anythign else
		GameObject intro = Instantiate(introTutorialPrefab);
		DontDestroyOnLoad(intro);
		tutorialPlayed = true;
		// Developer start path: when the device is flagged as a new user and devStart_doIntro is
		// 0, the server is asked to grant the experience for account level 5 and the win keys of
		// every battle whose mapID is "2000".
		if (PlayerPrefs.HasKey("devStart_newUser") && PlayerPrefs.GetInt("devStart_newUser") == 1 &&
			PlayerPrefs.HasKey("devStart_doIntro") && PlayerPrefs.GetInt("devStart_doIntro") == 0)
		{
			ServerManager.Instance.SendMSG_giveUserExp(AccountLevelDB.ExpToLevel(5));

			List<int> winKeys = new List<int>();

			foreach (BattleDB.BattleDBItem battle in BattleDB.GetAllBattles().Values)
			{
				if (battle.mapID == "2000")
				{
					winKeys.Add ( battle.winKey );
				}
			}
			// The keys are sent in one batch, and the message is skipped when no battle matched.
			if ( winKeys.Count > 0 )
			{
				ServerManager.Instance.SendMSG_addKeys( winKeys.ToArray(), true );
			}
		}

		// With devStart_doIntro at 0, tutorial completion is recorded unless the user already
		// holds the first tutorial end key.
		if (PlayerPrefs.HasKey ("devStart_doIntro") && PlayerPrefs.GetInt ("devStart_doIntro") == 0 &&
			!BlitzHelper.currentUser.keys.ContainsKey(IntroTutorialManager.KEY_TUTORIAL_END_1))
		{
			TutorialProgressManager.tutorialCompleted();
		}
		// Achievement progress must finish loading before the sequence continues; this loop has no
		// time limit.
		Singleton<AchievementManager>.Instance.LoadPlayerAchievementProgress ();
		while (!Singleton<AchievementManager>.Instance.IsPlayerProgressLoaded())
		{
			yield return null;
		}

		// s_RequiredDownloadsDone is set as the last step of DoRequiredDownloads, so this holds
		// the rest of the sequence until that task has also applied quality settings.
		if (!s_RequiredDownloadsDone)
		{
			Debug.LogWarning("<color=maroon>Wait for required downloads</color>");
			yield return new WaitUntil(() => s_RequiredDownloadsDone);
		}

		// Gives the purchaser up to one second of unscaled time to initialize, then continues
		// whether or not it did; the warning is logged once, on the frame the timer runs out.
		float timeout = 1.0f;
		Debug.Log("Initializing IAPPurchaser");
		if (Singleton<IAPPurchaser>.Instance != null)
		{
			while (!Singleton<IAPPurchaser>.Instance.IsInitialized() && timeout > 0.0f)
			{
				timeout -= Time.unscaledDeltaTime;
				if (timeout <= 0.0f)
				{
					Debug.LogWarning("IAPPurchaser failed to initialize within 2 seconds");
				}
				yield return null;
			}
		}
		
		// Random background downloading is allowed only for users past the final tutorial
		// checkpoint. For other users, OnTutorialEnd turns it on and queues the held-back bundles
		// when the tutorial finishes.
		int finalTutorialCheckpointKey = GSProperties.ByIdAsInt ("final tutorial checkpoint key");
		bool finalTutorialCheckpointCleared = BlitzHelper.currentUser.HasKey (finalTutorialCheckpointKey);

		Core.ABMs.SetRandomDownloadingAllowed (finalTutorialCheckpointCleared);

		if (!finalTutorialCheckpointCleared)
		{
			IntroTutorialManager.OnTutorialEnd += OnTutorialEnd;
		}
		
		// Load all the score stuff.
		ELog.startTimer ("onceOffStuff");
		// startSceneRan limits doOnceOffStuff to the first pass after launch or restart;
		// RestartGame sets it back to false.
		if (BlitzHelper.startSceneRan == false)
		{
			yield return StartCoroutine (doOnceOffStuff ());
		}
		ELog.endTimer ("onceOffStuff");
		// GC for loading into battle later
		Resources.UnloadUnusedAssets ();
		BlitzHelper.startSceneRan = true;
		CDM.Start ();

		LoadingManager.Instance.MarkPartialProgress(0.6f);
		Debug.Log("HI ROBIN");
		Singleton<HelpshiftManager>.Instance.Initialize ();
		CMPShareUtils.Initialize();
		Debug.Log("GDPR: Starting");
		CMPGDPRUtils.Initialize();
		// Only in countries where CMPGDPRUtils enforces consent, the dialog is shown again and
		// again until checkIfGDPRAgreedPolicyUpdates returns true. Each showing blocks on
		// m_WaitingOnGDPR, which onGDPRAgree clears; the dialog is given this object's name.
		if (CMPGDPRUtils.Instance.checkIsGDPREnforcedCountry())
		{
			Debug.Log("GDPR: IN CORRECT COUNTRY");
			Debug.Log("CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates(): "+CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates());
			var UserGDPRAgreed = CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates();
			
			while (!UserGDPRAgreed)
			{
				Debug.Log("GDPR agreed: "+UserGDPRAgreed);
				CMPGDPRUtils.Instance.showGDPRDialog(gameObject.name);
				m_WaitingOnGDPR = true;
				while (m_WaitingOnGDPR)
				{
					yield return null;
				}
				UserGDPRAgreed = CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates();
			}
		}
		
		Singleton<AppsFlyerManager>.Instance.onLogin ();
		
		Singleton<NotificationManager>.Instance.Init ();
	
		Singleton<RaidEventManager>.Instance.Initialize();

		if (!tutorialPlayed)
		{
			ELog.startTimer ("villageLoad");
			Singleton<PostBattleClearManager>.Instance.EnterVillageFirstTime ();
		}
		yield return null;
	}

	/// <summary>
	/// Reply handler for the consent dialog. The string is only logged; clearing m_WaitingOnGDPR
	/// lets Start re-read the agreement state and decide whether to show the dialog again.
	/// </summary>
	public void onGDPRAgree(string isAgreed)
	{
		Debug.LogWarning("GDPR: "+isAgreed);
		m_WaitingOnGDPR = false;
	}
	/// <summary>
	/// Returns the existing menus manager or creates one for the address, so DoInitialDownloads and
	/// DoRequiredDownloads share one instance; when a manager exists, the address argument is
	/// ignored.
	/// </summary>
	Core.ABM GetOrCreateMenusABM(string address)
	{
		if (MenusABM.Exists() == true)
		{
			return MenusABM.Get();
		}
		return MenusABM.Create(address);
	}
	/// <summary>
	/// Same get-or-create rule as GetOrCreateMenusABM, applied to EnvABM.
	/// </summary>
	Core.ABM GetOrCreateEnvABM(string address)
	{
		if (EnvABM.Exists() == true)
		{
			return EnvABM.Get();
		}
		return EnvABM.Create(address);
	}
	/// <summary>
	/// Same get-or-create rule as GetOrCreateMenusABM, applied to CharABM.
	/// </summary>
	Core.ABM GetOrCreateCharABM(string address)
	{
		if (CharABM.Exists() == true)
		{
			return CharABM.Get();
		}
		return CharABM.Create(address);
	}
	/// <summary>
	/// Runs DoInitialDownloads and StartPreloadingStreamingAssets as two TaskManager tasks at once
	/// and checks each frame until both report Complete. The completion callbacks only log the
	/// elapsed load time.
	/// </summary>
	IEnumerator DoInitialDownloadsAndStreamingAssets()
	{
		TaskManager.Task downloads = TaskManager.Instance.CreateTask(DoInitialDownloads());
		TaskManager.Task streamingAssets = TaskManager.Instance.CreateTask(StartPreloadingStreamingAssets());

		downloads.Start(() =>
		{
			Debug.LogWarningFormat("<color=maroon>DOWNLOADS COMPLETE</color> {0}", LoadingManager.Instance.GetBigLoadTime());
		});
		streamingAssets.Start(() =>
		{
			Debug.LogWarningFormat("<color=maroon>PRELOAD COMPLETE</color> {0}", LoadingManager.Instance.GetBigLoadTime());
		});
		while ((downloads.Complete == false) || (streamingAssets.Complete == false))
		{
			yield return null;
		}
	}
	/// <summary>
	/// Prepares the three bundle managers and downloads the bundles the menus need before login,
	/// showing progress as downloaded bytes. It installs the audio and language sources from those
	/// bundles, then loads the data sets from the large data bundle and unloads that bundle.
	/// </summary>
	IEnumerator DoInitialDownloads()
	{
		Debug.LogFormat("<color=maroon>StartSceneManager.DoInitialDownloads() Initialize ABMs {0}</color>", LoadingManager.Instance.GetBigLoadTime().ToString());

		Core.ABM menusABM = GetOrCreateMenusABM(Settings.assetBundleAddress);
		Core.ABM envABM = GetOrCreateEnvABM(Settings.assetBundleAddress);
		Core.ABM charABM = GetOrCreateCharABM(Settings.assetBundleAddress);

		// The bundle loads below start only after ABMs.Initialized returns true.
		while (ABMs.Initialized() == false)
		{
			yield return null;
		}
		
		Debug.LogFormat("<color=maroon>StartSceneManager.DoInitialDownloads() Start downloading required bundles {0}</color>", LoadingManager.Instance.GetBigLoadTime().ToString());
		List<string> persistentMenuBundles = new List<string>()
		{
			"audiosource",
			"languagesource",
			"bindata"
		};
		
		// In the editor, when the menus manager is in simulation mode, the menus bundle itself is
		// left out of the persistent list; everywhere else it loads with the other three.
		if (!(Application.isEditor && ABMs.Get(DMBundleUtil.ABM_MENUS).IsSimulationMode()))
		{
			persistentMenuBundles.Add( DMBundleUtil.ABM_MENUS_BUNDLE );
		}

		// The returned handle is kept so this same load can be released with UnloadBundle once
		// GSStaticDataManager has read the data sets.
		int largeDataHandle = menusABM.LoadBundle(GSStaticData.GOOGLESHEETS_DATA_BUNDLE, false, true);
		BundleListHandle menuBundleList = menusABM.LoadBundleList(persistentMenuBundles, true);
		BundleListHandle envBundleList = envABM.LoadBundleList(new List<string>() { DMBundleUtil.ABM_ENV_BUNDLE }, true);
		BundleListHandle charBundleList = charABM.LoadBundleList( new List<string>() { DMBundleUtil.ABM_CHAR_BUNDLE }, true );
		charABM.LoadBundle( "shardofwhispers_bundle", false, false );
		menusABM.LoadBundle("prefab_listitems", true, true);
		
		LoadingManager.Instance.SetDownloadingTextActive (true);
		// Waits for the data bundle and the three bundle lists only; the separate
		// shardofwhispers_bundle and prefab_listitems loads are not part of this condition.
		while (menusABM.IsAssetBundleLoaded(GSStaticData.GOOGLESHEETS_DATA_BUNDLE) == false ||
			   menuBundleList.IsDone() == false ||
			   envBundleList.IsDone() == false ||
			   charBundleList.IsDone() == false)
		{
			long bytes = 0;
			long total = 0;
			ABMs.GetBytes(ref bytes, ref total);
			// A zero total means there is nothing measurable to download yet, so the byte text is
			// hidden instead of showing 0 of 0.
			if (total == 0)
			{
				LoadingManager.Instance.SetDownloadingTextActive (false);
			}
			else
			{
				LoadingManager.Instance.SetDownloadedBytesText (bytes, total);
			}
			yield return null;
		}	
		LoadingManager.Instance.SetDownloadingTextActive (false);
		
		// These assets come from bundles in the persistent list, which is why they are read only
		// after the wait above.
		LoadedAudioSource(menusABM.LoadAsset<GameObject>("audiosource", "MasterAudio"));
		LoadedLanguageSource(menusABM.LoadAsset<LanguageSourceAsset>("languagesource", "LanguageSourceMain"));
		
		DMBundleUtil.Initialize();
		while (DMBundleUtil.IsInitialized() == false)
		{
			yield return null;
		}
		
		yield return GSStaticDataManager.LoadGSDataSets();
		
		menusABM.UnloadBundle(GSStaticData.GOOGLESHEETS_DATA_BUNDLE, largeDataHandle);
		
		Debug.LogFormat("<color=maroon>StartSceneManager.DoInitialDownloads() Complete {0}</color>", LoadingManager.Instance.GetBigLoadTime().ToString());
	}
	
	/// <summary>
	/// Asks StreamingBundlesManager to begin preloading and waits for its callback. The nullable
	/// flag stays null until the callback fires, so the wait lasts until then. The result is only
	/// logged here.
	/// </summary>
	IEnumerator StartPreloadingStreamingAssets()
	{
		Debug.LogWarning("<color=maroon>Start preloading streaming assets</color>");
		bool? success = null;
		StreamingBundlesManager.Instance.StartPreloadingStreamingAssetBundles((result) =>
		{
			success = result;
		});
		yield return new WaitWhile(() => success == null);
		Debug.LogFormat("<color=maroon>Started preloading streaming bundles with result: {0}</color>", success.Value);
	}

	/// <summary>
	/// Advances a caller-owned timer by unscaled frame time and reports a timeout once. When the
	/// timer passes timeOutDuration, it is set to -1, an error with the location tag goes to
	/// analytics and true is returned. Later calls see the negative timer and return false without
	/// counting. Example: with a 600 second limit, only the call on the frame the total passes 600
	/// returns true.
	/// </summary>
	public static bool TimeOutCheck(ref float timer, float timeOutDuration, string location, string extraInfo)
	{
		if (timer < -Util.EPSILON)
		{
			return false;
		}

		timer += Time.unscaledDeltaTime;
		if (timer > timeOutDuration)
		{
			timer = -1.0f;
			AnalyticsManager.Instance.DoError(Str.Build("LOADING TIME OUT ", location), extraInfo);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Completes the streaming preload started before login. The wait polls TimeOutCheck, and on
	/// timeout the failure popup is shown once while the coroutine keeps waiting for the callback.
	/// A false result is reported to analytics and loading continues.
	/// </summary>
	IEnumerator FinishPreloadingStreamingAssets()
	{
		Debug.LogWarning("<color=maroon>Finish preloading streaming assets</color>");
		bool? success = null;
		LoadingManager.Instance.MarkPartialProgress(0.5f);
		// Progress is set to 0.5, then eased toward 0.8 while the preload finishes.
		LoadingManager.Instance.ApproachProgress(0.8f, 5.0f);
 		try
		{
			StreamingBundlesManager.Instance.FinishPreloadingStreamingAssetBundles((result) =>
			{
				success = result;
			});
 		}		
		catch (Exception ex)
		{
			AnalyticsManager.Instance.DoError(Str.Build("LOADING EXCEPTION H " , ex.Message), ex.StackTrace);
			throw ex;
		}
		
		float timer = 0.0f;
		yield return new WaitWhile(() => 
		{
			// The time limit is re-read from GSProperties on every frame of the wait.
			bool timedOut = TimeOutCheck(ref timer, GSProperties.ByIdAsFloat("finish preloading streaming assets time out duration"), "H", StreamingBundlesManager.Instance.GetProgressDebugLog());
			if (timedOut)
			{
				LoadingFailed();
			}
			return success == null;
		});
		if (!success.Value)
		{
			AnalyticsManager.Instance.DoError("PRELOADING NOT SUCCESSFUL H " , StreamingBundlesManager.Instance.GetProgressDebugLog());
		}
		
		Debug.LogFormat("<color=maroon>Finished preloading streaming bundles with result: {0}</color>", success.Value);
	}

	/// <summary>
	/// Runs as the shared s_RequiredDownloadsTask. The steps run in a fixed order: initialize
	/// DMBundleUtil, get the three managers, queue bundles from the sorted download queue, wait for
	/// loading, initialize ClassDB and apply quality settings. Exceptions are tagged B to G,
	/// reported to analytics and rethrown. Each wait reports a timeout after 600 seconds but keeps
	/// waiting.
	/// </summary>
	IEnumerator DoRequiredDownloads()
	{
		// Load required assets.
		try
		{
			DMBundleUtil.Initialize ();
		}
		catch (Exception ex)
		{
			AnalyticsManager.Instance.DoError(Str.Build("LOADING EXCEPTION B "  , ex.Message), ex.StackTrace);
			throw ex;
		}

		float timer = 0.0f;
		while (DMBundleUtil.IsInitialized () == false)
		{
			// A timeout here only sends the analytics error for stage B; the loop keeps waiting
			// whatever the result.
			TimeOutCheck (ref timer, 600f, "B", Str.EMPTY);
			yield return null;
		}
		
		// Load asset bundle manager.
		Core.ABM menusABM = null;
		Core.ABM envABM = null;
		Core.ABM charABM = null;
		try
		{
			Debug.Log(Str.Build("StartSceneManager.doBasicRequirements() Initialize menus ABM " , LoadingManager.Instance.GetBigLoadTime().ToString()));
			menusABM = GetOrCreateMenusABM(Settings.assetBundleAddress);
			envABM = GetOrCreateEnvABM(Settings.assetBundleAddress);
			charABM = GetOrCreateCharABM(Settings.assetBundleAddress);
		}
		catch (Exception ex)
		{
			AnalyticsManager.Instance.DoError(Str.Build("LOADING EXCEPTION C ", ex.Message), ex.StackTrace);
			throw ex;
		}
		
		timer = 0.0f;
		while (ABMs.Initialized () == false)
		{
			TimeOutCheck (ref timer, 600f, "C", Str.EMPTY);
			yield return null;
		}
		
		List<GSDownloadQueue> sortedQueue = null;
		
		try
		{
			Debug.Log(Str.Build("StartSceneManager.doBasicRequirements() Start downloading required bundles " , LoadingManager.Instance.GetBigLoadTime().ToString()));
			// The number of parallel download slots for each manager comes from GSProperties.
			menusABM.SetDownloadSlotCount (GSProperties.ByIdAsInt ("menus ABM download slots"));
			envABM.SetDownloadSlotCount (GSProperties.ByIdAsInt ("env ABM download slots"));
			charABM.SetDownloadSlotCount (GSProperties.ByIdAsInt ("chars ABM download slots"));
			
			sortedQueue = GSDownloadQueue.sortedDownloadQueue();
			
			// Required bundles.
			int finalTutorialCheckpointKey = GSProperties.ByIdAsInt ("final tutorial checkpoint key");
			bool finalTutorialCheckpointCleared = BlitzHelper.currentUser.HasKey (finalTutorialCheckpointKey);
			foreach (GSDownloadQueue entry in sortedQueue)
			{
				// Entries whose directory is null or names no existing manager are logged and
				// skipped instead of failing the whole queue.
				if (entry.directory == null || ABMs.Exists (entry.directory) == false)
				{
					Debug.LogError(Str.Build("StartSceneManager.doBasicRequirements: Download entry with id " , entry.id , " has a null directory."));
					continue;
				}

				// Required entries are marked required. The others join the background queue now,
				// unless they wait for the tutorial and the final checkpoint is not yet cleared;
				// OnTutorialEnd queues those later.
				if (entry.required)
				{
					ABMs.Get (entry.directory).SetBundleRequired (entry.assetbundle);
				}
				else if (!entry.waitForTutorial || finalTutorialCheckpointCleared)
				{
					ABMs.Get (entry.directory).AddBundleToDownloadQueue (entry.assetbundle);
				}
			}

			// The intro, tutorial and battle bundles are marked required on top of the queue
			// entries, while the village and menu scene bundles only go into the background queue.
			menusABM.SetBundleRequired ("intro_part02");
			menusABM.SetBundleRequired ("tutorial");
			menusABM.SetBundleRequired ("sprite_intro_tutorial_bundle");
			menusABM.SetBundlesRequired (BattleManager.REQUIRED_BUNDLE_LIST);
			menusABM.SetBundleRequired (BattleManager.BATTLE_SCENE_BUNDLE);
			menusABM.AddBundlesToDownloadQueue (VillageManager.REQUIRED_BUNDLE_LIST);
			menusABM.AddBundleToDownloadQueue (VillageManager.VILLAGE_SCENE_BUNDLE);
			menusABM.AddBundleToDownloadQueue (VillageManager.TUTORIAL_SCENE_BUNDLE);
			menusABM.AddBundleToDownloadQueue (VillageManager.MENUS_SCENE_BUNDLE);
		}
		catch (Exception ex)
		{
			AnalyticsManager.Instance.DoError(Str.Build("LOADING EXCEPTION D " , ex.Message), ex.StackTrace);
			throw ex;
		}
		
		timer = 0.0f;
		// Holds until none of the three managers is loading; the stage D timeout is only reported.
		while (menusABM.IsLoading () || envABM.IsLoading () || charABM.IsLoading ())
		{
			TimeOutCheck (ref timer, 600f, "D", Str.EMPTY);
			yield return null;
		}
		
		try 
		{
			Debug.Log(Str.Build("StartSceneManager.doBasicRequirements() Required bundles downloaded " , LoadingManager.Instance.GetBigLoadTime().ToString()));
		}
		catch (Exception ex)
		{
			AnalyticsManager.Instance.DoError(Str.Build("LOADING EXCEPTION E " , ex.Message), ex.StackTrace);
			throw ex;
		}

		yield return null;

		try
		{
			ClassDB.init();
		}
		catch (Exception ex)
		{
			AnalyticsManager.Instance.DoError(Str.Build("LOADING EXCEPTION F " , ex.Message), ex.StackTrace);
			throw ex;
		}

		yield return null;

		try
		{
			ApplyQualitySettings ();
			Debug.Log(Str.Build("StartSceneManager.doBasicRequirements() Done " , LoadingManager.Instance.GetBigLoadTime().ToString()));
		}
		catch (Exception ex)
		{
			AnalyticsManager.Instance.DoError(Str.Build("LOADING EXCEPTION G " , ex.Message), ex.StackTrace);
			throw ex;
		}
		// Set last, so Start resumes only after quality settings are applied; the task reference
		// is cleared so RestartGame has nothing left to stop.
		s_RequiredDownloadsDone = true;
		s_RequiredDownloadsTask = null;
	}
	
	/// <summary>
	/// Instantiates the loaded audio prefab and keeps the instance across scene loads; a null asset
	/// is logged and nothing is created.
	/// </summary>
	public static void LoadedAudioSource(GameObject asset)
	{
		if(asset == null)
		{
			Debug.LogError("Audio Source could not be loaded from asset bundle!");
			return;
		}
		
		GameObject newObj = Instantiate(asset);
		DontDestroyOnLoad(newObj);
		
		Debug.Log("Successfully loaded " + asset.name);
	}
	
	/// <summary>
	/// Replaces the localization sources with the one from the bundle. A null asset, or one without
	/// mSource, is logged and leaves the sources untouched. On success postIntroSourceLoaded is
	/// set, and RestartGame clears it.
	/// </summary>
	public static void LoadedLanguageSource(LanguageSourceAsset asset)
	{
		if (asset == null)
		{
			Debug.LogError("Language Source could not be loaded from asset bundle!");
			return;
		}
		
		if (asset.mSource != null)
		{
			//this is a fun issue to misunderstand!
			//LocalizationManager.Sources.Add(asset.mSource) just appends the source to the list, whereas it already contains the globalsource
			//so this removes all sources and completely reloads localizationmanager
			for (int i = 0; i < LocalizationManager.Sources.Count; i--, i++) //because it gets decremented later
			{
				// The loop header's i--, i++ leaves i at 0, so each pass removes the first source.
				// Provided RemoveSource shrinks Sources, two sources are removed in two passes and
				// the loop ends when Count reaches 0.
				LocalizationManager.RemoveSource(LocalizationManager.Sources[i]);
			}
			
			LocalizationManager.AddSource(asset.mSource);
			LocalizationManager.UpdateSources();
			LocalizationManager.postIntroSourceLoaded = true;
			
			Debug.Log("Successfully loaded " + asset.name);
		}
		else
		{
			Debug.LogError("No language source on bundled asset " + asset.name + ".");
		}
	}


	/// <summary>
	/// Per-launch setup guarded by BlitzHelper.startSceneRan in Start: it initializes DOTween, sets
	/// up or discards this scene's debug canvas, and loads the battle, crafting and story tables.
	/// </summary>
	private IEnumerator doOnceOffStuff()
	{
		DOTween.Init();
		//We need to see if a debugCanvas exists first
		
		if(D.dcm == null)
		{
			debugCanvas.init();
			D.LogToScreen("debug box initialized");
		}
		else
		{
			Destroy(debugCanvas.gameObject.gameObject);
		}

		BattleDB.init();
		
		CraftingDB.init();
		
		DB.StoryDB.Init();
		
		yield return null;
	}

	//temporary method
	public string getEnemyPreset()
	{
		// Returns a fixed JSON object whose keys "0", "1" and "2" each hold an array of enemy
		// entries.
		return "{\"0\":" + "[{\"name\":\"Blob\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Blob 2\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Crab\",\"classID\":2,\"maxHP\":25,\"speed\":10,\"skillIDs\":[4],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}]" + ",\"1\":" + "[{\"name\":\"Blob\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Evil Barb\",\"classID\":5,\"maxHP\":35,\"speed\":10,\"skillIDs\":[5],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Crab\",\"classID\":2,\"maxHP\":20,\"speed\":10,\"skillIDs\":[4],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}]" + ",\"2\":" +  "[{\"name\":\"Sand Golem\",\"classID\":13,\"maxHP\":80,\"speed\":10,\"skillIDs\":[1],\"id\":0,\"passiveIDs\":[],\"isBoss\":true}]}";
	}
	
	//temporary method
	public string getHeroPreset()
	{
		// Returns a fixed JSON array of three hero entries, in the same entry format as
		// getEnemyPreset.
		return "[{\"name\":\"Bear\",\"classID\":10,\"maxHP\":100,\"speed\":10,\"skillIDs\":[10,11],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Ivy Druid\",\"classID\":3,\"maxHP\":100,\"speed\":10,\"skillIDs\":[12,14],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Barbarian\",\"classID\":1,\"maxHP\":100,\"speed\":10,\"skillIDs\":[9,2],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}]";
	}
	
	/// <summary>
	/// Returns the game to a pre-login state and lets StartSceneReloadHelper start over. The state
	/// machine, CDM, the download task and then every coroutine are stopped first, so nothing
	/// resumes mid-reset. Cleared flags and Settings make Start take the endpoint path again. Data
	/// tables, singletons and bundle managers are reset, then scene objects outside a kept set are
	/// destroyed.
	/// </summary>
	public static void RestartGame()
	{
		Debug.Log("-------------RESETTING THE GAME-------------");
		GameStateManager.Reset();
		CDM.Stop();
		if (s_RequiredDownloadsTask != null)
		{
			s_RequiredDownloadsTask.Stop();
			s_RequiredDownloadsTask = null;
		}

		var monoBehaviours = FindObjectsOfType<MonoBehaviour>();
		foreach (var behaviour in monoBehaviours)
		{
			behaviour.StopAllCoroutines();
		}

		// loggedIn false and an empty serverAddress send the next Start back through endpoint
		// fetching and the pre-login path; startSceneRan false lets doOnceOffStuff run again.
		LoginManager.loggedIn = false;
		BlitzHelper.startSceneRan = false;
		BlitzHelper.currentUser = null;
		s_RequiredDownloadsDone = false;
		// Clear out old server data.
		ServerManager.Instance.ClearData ();
		// Clear out server address so it doesn't
		// move past asset bundle assignment.
		Settings.assetBundleAddress = null;
		Settings.jsonAddress = null;
		Settings.language = "EN";
		// Clear to false. It will be loaded again.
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

		QuestManager.Instance.ClearDamageData ();

		// Reset runs on every Singleton component found, before any object is destroyed, and
		// separately on SocialManager's instance.
		var singletons = FindObjectsOfType<Singleton>();
		foreach (var singleton in singletons)
		{
			singleton.Reset();
		}
		
		SingletonWithoutMonoBehaviour<SocialManager>.Instance.Reset();
		
		List<GameObject> toRemove = new List<GameObject>();
		List<GameObject> singletonsToRemove = new List<GameObject>();
		// Objects carrying any of the listed components, or matching the two names checked below,
		// survive the restart. All other objects are destroyed, plain objects first and Singleton
		// holders second.
		var gameObjects = FindObjectsOfType<GameObject>();
		foreach (var o in gameObjects)
		{
			if (o.GetComponent<ELog>() != null) continue;
			if (o.GetComponent<Pushwoosh>() != null) continue;
			if (o.GetComponent<PushNotificationsIOS>() != null) continue;
			if (o.GetComponent<PushNotificationsAndroid>() != null) continue;
			if (o.GetComponent<IAPPurchaser>() != null) continue;
			if (o.GetComponent<Analytics_TALDAVIO>() != null) continue;
			if (o.GetComponent<PriviFenManager>() != null) continue;
			if (o.GetComponent<PriviFenSDKUtils>() != null) continue;
			if (o.GetComponent<CMPShareUtils>() != null) continue;
			if (o.GetComponent<CMPLoginUtils>() != null) continue;
			if (o.GetComponent<ShopPurchaseManager>() != null) continue;
			if (o.GetComponent<Core.ABM>() != null) continue;
			if (string.Equals(o.name, "Unity IAP")) continue;
			if (string.Equals(o.name, "IAPUtil")) continue;
			
			if (o.GetComponent<Singleton>()) singletonsToRemove.Add(o);
			else toRemove.Add(o);
		}
		
		foreach (var o in toRemove)
		{
			// Each Destroy is wrapped so that one exception does not stop the remaining objects
			// from being removed.
			try
			{
				Destroy(o);
			}
			catch
			{
			}
		}
		foreach (var o in singletonsToRemove)
		{
			try
			{
				Destroy(o);
			}
			catch
			{
			}
		}
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
				
		// Created after the object list was gathered, so it is not among the objects destroyed
		// above; StartSceneReloadHelper carries the restart on from here.
		GameObject restartHelper = new GameObject("_restartHelper");
		restartHelper.AddComponent<StartSceneReloadHelper>();
	}
	
	/// <summary>
	/// Handler for IntroTutorialManager.OnTutorialEnd, subscribed in Start when the final
	/// checkpoint is not cleared. A conditional tutorial is ignored and the handler stays
	/// subscribed. Otherwise it unsubscribes, allows random downloading and queues the
	/// waitForTutorial entries that DoRequiredDownloads held back, skipping entries with a missing
	/// directory in the same way.
	/// </summary>
	private static void OnTutorialEnd()
	{
		if (!IntroTutorialManager.isConditionalTutorial)
		{
			IntroTutorialManager.OnTutorialEnd -= OnTutorialEnd;
			
			Core.ABMs.SetRandomDownloadingAllowed (true);
			
			List<GSDownloadQueue> sortedQueue = GSDownloadQueue.sortedDownloadQueue();
			foreach (GSDownloadQueue entry in sortedQueue)
			{
				if (entry.directory == null || ABMs.Exists (entry.directory) == false)
				{
					Debug.LogError(Str.Build("StartSceneManager.doBasicRequirements: Download entry with id " , entry.id , " has a null directory."));
					continue;
				}
				
				if (entry.waitForTutorial)
				{
					ABMs.Get (entry.directory).AddBundleToDownloadQueue (entry.assetbundle);
				}
			}
		}
	}

	/// <summary>
	/// Shows a localized popup whose confirm action is RestartGame, so acknowledging a load failure
	/// restarts the whole game.
	/// </summary>
	private void LoadingFailed()
	{
		PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_FailedLoadingGame_Header, I2.Loc.ScriptLocalization.TXT_SCRIPTS_FailedLoadingGame_Message, RestartGame);
	}

	/// <summary>
	/// Sends the preload progress log to analytics before showing the restart popup.
	/// </summary>
	private void PreloadingStreamingAssetsFailed()
	{
		AnalyticsManager.Instance.DoError("PRELOADING FAILED " , StreamingBundlesManager.Instance.GetProgressDebugLog ());
		LoadingFailed ();
	}

	/// <summary>
	/// Subscribed in Awake and removed in OnDestroy, so the static event does not call into a
	/// destroyed manager after the scene changes.
	/// </summary>
	void Awake()
	{
		StreamingBundlesManager.OnPreloadFailed += PreloadingStreamingAssetsFailed;
	}

	void OnDestroy()
	{
		StreamingBundlesManager.OnPreloadFailed -= PreloadingStreamingAssetsFailed;
	}
}
