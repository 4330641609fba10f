/*
 * Drives a persistent loading overlay with two modes: a full-screen "big" load whose background
 * prefab is chosen by first-launch state or game mode, and a semi-transparent "small" spinner
 * load. Show and hide calls run through fade coroutines that swap the screen content at the fully
 * black point and then run caller callbacks. Progress is kept in lastProgress, which only rises;
 * MarkPartialProgress locks in a finished fraction, and later values scale into the remainder.
 * Update eases progress toward an ApproachProgress target and turns the spinner. LateUpdate keeps
 * the active objects in line with HideLoading, and a reference-counted input blocker goes with
 * both modes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using Core;
using I2.Loc;
using UnityEngine.Rendering;

public partial class LoadingManager : Singleton<LoadingManager>
{
  /// <summary>
  /// Player-pref key read as 0 until a big load finishes with keepFirstLoad false; ShowBigLoad uses
  /// it to pick the intro or the restart screen.
  /// </summary>
  private static string FIRST_LOAD_KEY = "FirstLoadingScreen";

  /// <summary>
  /// Duration in seconds of each fade leg, so FadeAndDoAction takes about twice this before its
  /// after callback runs.
  /// </summary>
  public float fadeTime = 0.1f;

  /// <summary>
  /// Spinner rotation rate in degrees per second, applied about the z axis in Update.
  /// </summary>
  public float smallLoadRotationSpeed = -50f;

  /// <summary>
  /// Approach state set by ApproachProgress; -1 marks no active approach, and MarkPartialProgress
  /// restores that to end one.
  /// </summary>
  private float approachProgressStart = -1f;
  private float approachProgressEnd = -1f;
  private float approachTimeStart = -1f;
  private float approachTimeEnd = -1f;

  public float progress
  {
    set
    {
      // Maps value into the part not yet locked by MarkPartialProgress, e.g. partialProgress 0.5
      // and value 0.4 give 0.5 + 0.4 * 0.5 = 0.7.
      float progressStep = 1f - partialProgress;
      float computedProgress = partialProgress + value * progressStep;

      // lastProgress only rises, so a lower or negative value (such as the default
      // startingProgress of -1) leaves the bar where it is.
      if (lastProgress < computedProgress)
        lastProgress = computedProgress;

      UpdateText();
    }
  }

  public bool isFirstLoad = true;
  public bool isIntro = false;


	void Awake ()
	{
		isFading = false;
	}
	
	// Use this for initialization
	void Start () 
	{
		DontDestroyOnLoad(gameObject);
	}

  private void UpdateText()
  {
    string loadingText = ScriptLocalization.TXT_UI_Generic_Loading;
    // A negative lastProgress shows the plain loading text; otherwise the percent is rounded, e.g.
    // 0.734 gives 73, and placed into the intro or normal format string.
    if (lastProgress >= 0)
    {
      int assetLoadPercent = Mathf.RoundToInt(lastProgress * 100f);

      string localizedText = isIntro ? ScriptLocalization.TXT_UI_Downoading_Screen_Progress : ScriptLocalization.TXT_UI_Loading_Screen_Progress;
      loadingText = string.Format(localizedText, assetLoadPercent);
      lastProgressDisplayed = assetLoadPercent;
    }

    smallLoadingText.text = loadingText;
    bigLoadingText.text = loadingText;
    bigLoadingBar.fillAmount = lastProgress;
  }

  /// <summary>
  /// Writes into the same bytesText as SetLoadingCountText, so whichever is called last is shown.
  /// </summary>
  public void SetDownloadedBytesText(long bytes, long total)
  {
    string finalText = bytes.BytesToMB() + " / " + total.BytesToMB() + " " + LocUtil.Localize("TXT_SCRIPTS_Bytes_MB");
    if (bytesText != null)
      bytesText.text = finalText;
  }

  public void SetLoadingCountText(int count, int total)
  {
    string finalText = count + " / " + total + " " + LocUtil.Localize("TXT_INTRO_Bundles");
    if (bytesText != null)
      bytesText.text = finalText;
  }

  public void SetDownloadingTextActive(bool active)
  {
    // Refreshes the progress text right away so the label matches the new state.
    isDownloading = active;

    if (bytesText != null)
      bytesText.gameObject.SetActive(active);
    UpdateText();
  }

  /// <summary>
  /// Begins an eased approach from the current lastProgress toward percent, which Update runs each
  /// frame.
  /// </summary>
  public void ApproachProgress(float percent, float seconds)
  {
    approachTimeStart = Time.realtimeSinceStartup;
    approachTimeEnd = approachTimeStart + seconds;
    approachProgressStart = lastProgress;
    approachProgressEnd = percent;
  }
	
	// Update is called once per frame
	void Update () 
	{
    if (showingSmallLoad)
    {
      smallLoadRotation += Time.deltaTime * smallLoadRotationSpeed;
      smallLoadSpinner.transform.rotation = Quaternion.Euler(0f, 0f, smallLoadRotation);
    }

    // Easing covers 1 - 1/(t+1)^2 of the gap with t in units of seconds: from 0.2 toward 0.6 over
    // 2 seconds, at 2 s progress is 0.2 + 0.4 * 0.75 = 0.5, at 6 s about 0.575, so the target is
    // neared but never reached.
    if (lastProgress < approachProgressEnd)
    {
      float timeLength = approachTimeEnd - approachTimeStart;
      float elapse = (Time.realtimeSinceStartup - approachTimeStart) / timeLength;
      float progressLength = approachProgressEnd - approachProgressStart;
      progress = approachProgressStart + progressLength * (1f - (1f / Mathf.Pow((elapse + 1f), 2f)));
    }
	}

  /// <summary>
  /// Locks a fraction of the remaining range: partialProgress 0 with progress 0.5 gives 0.5, a
  /// second call with 0.5 gives 0.75; it also ends any running approach.
  /// </summary>
  public void MarkPartialProgress(float progress)
  {
    float oldRemainderProgress = 1f - partialProgress;
    float newPartialProgress = partialProgress + progress * oldRemainderProgress;
    partialProgress = newPartialProgress;
    approachProgressEnd = -1f;
  }

  public bool IsLoading()
  {
    // Reads the state flags, unlike IsShowingLoading, which checks which objects are active.
    return inputBlockerEnabled || showingBigLoad || showingFirstLoad || showingSmallLoad;
  }

  public void EnableInputBlocker()
  {
    // Count of enable calls, lowered by each DisableInputBlocker down to no less than zero.
    m_RefCount++;
    Debug.Log("Enabled Blocker, InputBlockers: " + m_RefCount);
    
    inputBlockerEnabled = true;
    
    // While loading is hidden the flag is still set, and LateUpdate turns on the blocker object
    // once hiding ends.
    if(!HideLoading.LoadingHidden())
      inputBlocker.SetActive(true);
  }

  public void DisableInputBlocker()
  {
    if (m_RefCount > 0)
      m_RefCount--;
    
    Debug.Log("Disabled Blocker, InputBlockers: " + m_RefCount);
    
    inputBlockerEnabled = false;
    inputBlocker.SetActive(false);
  }

  public void ShowBigLoad(System.Action actionWhileBlack = null, float startingProgress = -1f, System.Action actionAfterShown = null, GameState gameState = GameState.None, GameMode battleMode = GameMode.None)
  {
    Debug.Log("ShowBigLoad()");
    // A big load already up runs both callbacks right away, with no fade.
    if (showingBigLoad)
    {
      if (actionWhileBlack != null)
        actionWhileBlack();
      if (actionAfterShown != null)
        actionAfterShown();
      return;
    }

    Screen.sleepTimeout = SleepTimeout.NeverSleep;
    Application.backgroundLoadingPriority = ThreadPriority.High;
    ABMs.SetBackgroundDownloadingAllowed(false);
    bigLoadStart = Time.realtimeSinceStartup;
    
    partialProgress = 0f;

    // Putting lastProgress and the approach end both at 0 stops any approach, since Update needs
    // lastProgress below the end.
    lastProgress = 0f;
    approachProgressEnd = 0f;
    progress = startingProgress;

    if (showingSmallLoad)
    {
      HideSmallLoad();
    }

    if(isFirstLoad)
    {
      showingFirstLoad = true;
      Screen.sleepTimeout = SleepTimeout.NeverSleep;      
    }

    bytesText.text = Str.EMPTY;
    loadingTip.text = Str.EMPTY;

    // iterate through loading screen prefab and make sure there isn't
    // any weird alpha values that might have previously been applied
    bigLoadingText.transform.ApplyRecursively(t => t.GetComponent<CanvasRenderer>().SetAlpha(1f));

    string loadingScreenPath = Str.EMPTY;
    if (isFirstLoad)
    {
      // Key value 0 means no first big load has ever finished, which selects the intro screen and
      // the download wording in UpdateText.
      isIntro = BlitzPlayerPrefs.GetInt(FIRST_LOAD_KEY, 0) == 0;
      if (isIntro)
      {
        loadingScreenPath = introLoadingScreenPath;
      }
      else
      {
        loadingScreenPath = restartLoadingScreenPath;
      }
    }
    else
    {
      // Callers may pass the mode; if they don't, the current battle mode picks the screen, and
      // modes not listed fall back to the village screen.
      if (gameState == GameState.None)
      {
        gameState = GameStateManager.GetGameState();
      }
      if (battleMode == GameMode.None)
      {
        battleMode = BattleInitData.gameMode;
      }
      switch (battleMode)
      {
        case GameMode.Story:
        case GameMode.ChallengeEvent:
          loadingScreenPath = pveLoadingScreenPath;
          break;
        case GameMode.Tournament:
        case GameMode.Arena:
          loadingScreenPath = pvpLoadingScreenPath;
          break;
        case GameMode.DraftDungeon:
          loadingScreenPath = ddLoadingScreenPath;
          break;
        case GameMode.DailyDungeon:
          loadingScreenPath = dadLoadingScreenPath;
          break;
        case GameMode.Tower:
          loadingScreenPath = towerLoadingScreenPath;
          break;
        default:
          loadingScreenPath = villageLoadingScreenPath;
          break;
      }
    }

    var loadingScreenToSpawn = Resources.Load<RectTransform>(loadingScreenPath);
    if (loadingScreenToSpawn != null)
    {
      var loadScreenInstantiated = Instantiate(loadingScreenToSpawn, bigLoadBG, false);
    }
    else
    {
      Debug.LogError("LoadingManager.ShowBigLoad() Could not find prefab " + loadingScreenPath);

      loadingScreenToSpawn = Resources.Load<RectTransform>(introLoadingScreenPath);
    }    
    
    // Screen state changes only once the fade is fully black, and actionAfterShown runs after the
    // fade clears; showingBigLoad is set at that black point too.
    StartCoroutine(FadeAndDoAction( () =>
    {
      showingBigLoad = true;
      if(!isFirstLoad)
        loadingTip.text = GSLoadingTip.PickLoadingTip();

      if(!HideLoading.LoadingHidden())
      {
        bigLoad.SetActive(true);
        bytesText.gameObject.SetActive(true);
        loadingTip.gameObject.SetActive(true);
      }

      if(actionWhileBlack != null)
        actionWhileBlack();
    }, actionAfterShown));
  }    

  public void ShowSmallLoad(float opacity = 0.6f, System.Action actionOnceDone = null, float startingProgress = -1f)
  {
    // One load at a time: if either is up, the callback runs at once and nothing else changes.
    if (showingBigLoad || showingSmallLoad)
    {
      if (actionOnceDone != null)
        actionOnceDone();
      return;
    }

    Debug.Log("LoadingManager: Showing small load");
    showingSmallLoad = true;
    partialProgress = 0f;
    progress = startingProgress;
    smallLoadRotation = 0f;
    smallLoadSpinner.transform.rotation = Quaternion.Euler(0f, 0f, smallLoadRotation);
    
    if(!HideLoading.LoadingHidden())
    smallLoad.SetActive(true);

    StartCoroutine(FadeSmallLoadCoroutine(opacity, actionOnceDone));
  }

  private IEnumerator FadeSmallLoadCoroutine(float opacity, System.Action actionOnceDone)
  {
    isFading = true;
    // Text and panel fade in parallel, both writing smallLoadAlpha; only the panel fade is awaited
    // before the callback.
    StartCoroutine(Util.Fade(smallLoadingText.transform, opacity, fadeTime, smallLoadAlpha, (float a) => smallLoadAlpha = a));
    yield return Util.Fade(smallLoad.transform, opacity, fadeTime, smallLoadAlpha, (float a) => smallLoadAlpha = a);
    isFading = false;

    if (actionOnceDone != null)
      actionOnceDone();
  }

  private IEnumerator HideSmallLoadCoroutine(System.Action actionOnceDone)
  {
    // Deactivates only after fading out, then puts the text alpha back to 1 so its renderers are
    // not left transparent.
    yield return FadeSmallLoadCoroutine(0f, null);
    showingSmallLoad = false;
    smallLoad.SetActive(false);
    smallLoadingText.transform.ApplyRecursively(t => t.GetComponent<CanvasRenderer>().SetAlpha(1f));

    if (actionOnceDone != null)
      actionOnceDone();
  }

  public float GetBigLoadTime()
  {
    return Time.realtimeSinceStartup - bigLoadStart;
  }

  /// <summary>
  /// Does nothing unless a big load is up; restores sleep, loading priority and background
  /// downloading before the fade-out.
  /// </summary>
  public void HideBigLoad(bool keepFirstLoad = false)
  {
    if (!showingBigLoad)
      return;

    DisableInputBlocker();

    // re-enable sleeptimeout, but only if intro tutorial isn't on
    if (!IntroTutorialManager.isTutorial)
      Screen.sleepTimeout = SleepTimeout.SystemSetting;

    Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
    ABMs.SetBackgroundDownloadingAllowed(true);

    StartCoroutine(FadeAndDoAction(() => 
    {
      // Reports the load time to analytics while the screen is black.
      AnalyticsManager.Instance.LoadScreen(Time.realtimeSinceStartup - bigLoadStart, isFirstLoad);

      long bytesDownloted = 0;
      long totalSize = 0;
      ABMs.GetBytes(ref bytesDownloted, ref totalSize);

      Debug.Log("LoadingManager: Loading time " + (Time.realtimeSinceStartup - bigLoadStart).ToString("F2") + " downloaded " + bytesDownloted.BytesToString());
      
      bigLoad.SetActive(false);
      // Unloads textures and destroys the spawned background's graphics and renderer materials,
      // then its children, so the next ShowBigLoad starts from an empty bigLoadBG.
      foreach (MaskableGraphic gra in bigLoadBG.GetComponentsInChildren<Image>())
      {
        if(gra.mainTexture != null)
          Resources.UnloadAsset( gra.mainTexture );
        Destroy(gra);
      }
      foreach(Renderer ren in bigLoadBG.GetComponentsInChildren<Renderer>())
      {
        foreach(Material mat in ren.materials)
        {
          if(mat.mainTexture != null)
            Resources.UnloadAsset(mat.mainTexture);
          DestroyImmediate(mat);
        }
      }
      foreach (Transform child in bigLoadBG.transform)
      {
        Destroy(child.gameObject);
      }

      Resources.UnloadUnusedAssets();
      System.GC.Collect(100);

      // keepFirstLoad leaves the first-load key unset, so the next big load still treats itself as
      // a first load.
      if (showingFirstLoad)
      {
        showingFirstLoad = false;
        if (!keepFirstLoad)
        {
          BlitzPlayerPrefs.SetInt(FIRST_LOAD_KEY, 1);
          isFirstLoad = false;
        }
      }
      showingBigLoad = false;
    }));
  }

  public void HideSmallLoad(System.Action actionOnceDone = null)
  {
    // The callback runs even when nothing is shown, so callers can always chain on it.
    if (!showingSmallLoad)
    {
      if (actionOnceDone != null)
        actionOnceDone();
      return;
    }

    Debug.Log("LoadingManager: Hiding small load");
    DisableInputBlocker();
    StartCoroutine(HideSmallLoadCoroutine(actionOnceDone));
  }

  /// <summary>
  /// Fades the overlay to opaque, runs during at full black, fades back out, then calls after;
  /// isFading covers the whole sequence.
  /// </summary>
  private IEnumerator FadeAndDoAction(System.Action during, System.Action after = null)
  {
    isFading = true;
    fade.gameObject.SetActive(true);
    yield return Util.Fade(fade.transform, 1f, fadeTime);

    during();

    yield return Util.Fade(fade.transform, 0f, fadeTime, 1f);
    fade.gameObject.SetActive(false);
    isFading = false;

    if (after != null)
    {
      after();
    }
  }

  private bool IsShowingLoading()
  {
    return (inputBlocker != null && inputBlocker.activeInHierarchy) ||
      (smallLoad != null && smallLoad.activeInHierarchy) ||
      (bigLoad != null && bigLoad.activeInHierarchy);
  }

  /// <summary>
  /// When HideLoading changes, turns the active objects for each current load state on or off to
  /// match.
  /// </summary>
  void LateUpdate()
  {
    if(IsLoading())
    {
      // nothing to do when the visible state already matches the hidden state
      if (HideLoading.LoadingHidden() != IsShowingLoading()) 
      {
        return;
      }

      bool showLoading = !HideLoading.LoadingHidden();

      if(smallLoad != null && showingSmallLoad)
      {
        smallLoad.SetActive(showLoading);
        smallLoadingText.gameObject.SetActive(showLoading);
      }
      
      if(inputBlocker != null && inputBlockerEnabled)
      {
        inputBlocker.SetActive(showLoading);
      }

      if(showingBigLoad)
      {
       
        if(showLoading)
        {
          // A big load coming back fades in instead of showing at once.
          StartCoroutine(FadeBackIn());
        }
        else
        {
          bigLoad.SetActive(showLoading);
        }
      }
    }
  }

  IEnumerator FadeBackIn()
  {
      fade.gameObject.SetActive(true);      
      yield return Util.Fade(fade.transform, 0f, fadeTime, 1f);
      fade.gameObject.SetActive(false);



      // Hiding may have come back during the fade, so it is checked again before showing.
      if(!HideLoading.LoadingHidden())
        bigLoad.SetActive(true);
  }
}
