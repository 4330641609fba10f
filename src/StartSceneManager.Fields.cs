using Core;
using UnityEngine;

// StartSceneManager's fields (the methods are in StartSceneManager.cs).
public partial class StartSceneManager
{
    // The required bundles' download, started once and shared by the scene's later loads.
    private static TaskManager.Task s_RequiredDownloadsTask;
    private static bool s_RequiredDownloadsDone;

    [SerializeField]
    private GameEnvironmentSettings settings;
    // The build number from the environment settings, for the logs.
    public static int m_buildNum;
    // The loading screen's prefab, made when no LoadingManager is there yet.
    [SerializeField]
    private GameObject loadingManager;
    [SerializeField]
    private GameObject introTutorialPrefab;
    [SerializeField]
    private DebugCanvasManager debugCanvas;

    // Starts the demo battle instead of the login when the downloads are done.
    public bool autoLoadDemoBattle;
    public bool readyToPlay;
    private bool loadSettingsScene;

    // Set while the GDPR dialog is shown; onGDPRAgree clears it.
    private bool m_WaitingOnGDPR;
}
