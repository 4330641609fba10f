using UnityEngine;
using UnityEngine.UI;

// LoadingManager's fields (the methods are in LoadingManager.cs).
public partial class LoadingManager
{
  // The full-screen load, its backdrop (the loading screen prefab goes under it), bar and texts.
  [SerializeField]
  private GameObject bigLoad;
  [SerializeField]
  private Transform bigLoadBG;
  [SerializeField]
  private Image bigLoadingBar;
  [SerializeField]
  private Text bigLoadingText;
  [SerializeField]
  private Text bytesText;
  [SerializeField]
  private Text loadingTip;

  // The small load: a spinner and a text over the current screen.
  [SerializeField]
  private GameObject smallLoad;
  [SerializeField]
  private Image smallLoadSpinner;
  [SerializeField]
  private Text smallLoadingText;

  // The black fade between screens, and the blocker that takes the touches while loading.
  [SerializeField]
  private Image fade;
  [SerializeField]
  private GameObject inputBlocker;

  // Resources paths of the loading screens, by what is being loaded.
  [SerializeField]
  private string introLoadingScreenPath;
  [SerializeField]
  private string restartLoadingScreenPath;
  [SerializeField]
  private string villageLoadingScreenPath;
  [SerializeField]
  private string pveLoadingScreenPath;
  [SerializeField]
  private string pvpLoadingScreenPath;
  [SerializeField]
  private string ddLoadingScreenPath;
  [SerializeField]
  private string dadLoadingScreenPath;
  [SerializeField]
  private string towerLoadingScreenPath;

  // True while the fade covers the screen (FadeAndDoAction).
  public bool isFading;

  private bool showingBigLoad;
  private bool showingFirstLoad;
  private bool showingSmallLoad;
  private bool isDownloading;
  private bool inputBlockerEnabled;
  // EnableInputBlocker calls not yet matched by DisableInputBlocker.
  private int m_RefCount;

  private float bigLoadStart;
  // The bar's value (0-1); partialProgress is the part of it already locked in.
  private float lastProgress;
  private int lastProgressDisplayed;
  private float partialProgress;
  private float smallLoadAlpha;
  private float smallLoadRotation;
}
