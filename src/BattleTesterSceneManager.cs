/*
 * Boots the battle tester scene as a coroutine: show the loading screen, initialize endpoints and
 * three asset bundle managers, load persistent menu bundles and pass their audio and language
 * assets to StartSceneManager, then load sprite bundles, initialize the class database and set up
 * the battle tester. Each stage polls its readiness once per frame before the next starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleTesterSceneManager : MonoBehaviour {

	IEnumerator Start(){

		LoadingManager preExistingLoadingManager = GameObject.FindObjectOfType<LoadingManager>();
		if(preExistingLoadingManager == null) {
			// Only spawn a loading manager when none is in the scene, and keep it across scene
			// loads so LoadingManager.Instance stays usable.
			GameObject loadingManager = GameObject.Instantiate(loadingManagerPrefab);
			DontDestroyOnLoad(loadingManager);
		}
		LoadingManager.Instance.ShowBigLoad();
		// Wait for the fade-in to finish before starting the heavy loading.
		while(LoadingManager.Instance.isFading){ yield return null; }
		
		QualitySettings.SetQualityLevel(1);

		if(Application.platform == RuntimePlatform.IPhonePlayer) {
			System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
		}

		Input.multiTouchEnabled = false;
		yield return EndpointManager.Instance.Initialize(StartSceneManager.InitializeFromEndpoints);

		//Create Asset Bundle Manager (ABM) instances
		Core.ABM menusABM = MenusABM.Create(Settings.assetBundleAddress);
		Core.ABM envABM = EnvABM.Create(Settings.assetBundleAddress);
		Core.ABM charABM = CharABM.Create(Settings.assetBundleAddress);
		while(!Core.ABMs.Initialized()) {yield return null;}

		DMBundleUtil.Initialize();
		
		//For loading critical data that we need to start the game
		Core.ABM startSceneABM = menusABM;
		Core.BundleListHandle persistentBundleList = startSceneABM.LoadBundleList(
			new List<string>(new string[] {
				"audiosource", 
				"languagesource", 
				"bindata", 
				GSStaticData.GOOGLESHEETS_DATA_BUNDLE
			}), true
		);
		// The audio and language assets below can only be read once this bundle list has finished.
		while(!persistentBundleList.IsDone()) {yield return null;}
		StartSceneManager.LoadedAudioSource(menusABM.LoadAsset<GameObject>("audiosource", "MasterAudio"));
		StartSceneManager.LoadedLanguageSource(menusABM.LoadAsset<I2.Loc.LanguageSourceAsset>("languagesource", "LanguageSourceMain"));
		while(!DMBundleUtil.IsInitialized()) {yield return null;}

		Core.ABM sceneSpecificABM = menusABM;
		
		Core.BundleListHandle bundleList = sceneSpecificABM.LoadBundleList(
			new List<string>(new string[] {
				"sprite_storyavatar_bundle", 
				"sprite_background_bundle", 
				"sprite_property_bundle",
			}),
			false
		);
		while(!bundleList.IsDone()) {yield return null;}

		DB.ClassDB.init();
		battleTester.Setup();

		//finish loading
		LoadingManager.Instance.HideBigLoad(false);
	}
}
