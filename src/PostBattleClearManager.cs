using System.Collections;
using Core;
using UnityEngine;

// Takes the player to the village, after the start or after a battle: under the big load it loads the
// village scene from its bundle, then the village model, and starts the scene's VillageManager with it.
public class PostBattleClearManager : Singleton<PostBattleClearManager>
{
    // The village scene, in the "scene_village" bundle (VillageManager.VILLAGE_SCENE_BUNDLE).
    private const string VILLAGE_SCENE = "village";

    private Coroutine m_Transition;
    private bool m_Done = true;

    // The first entry after the start waits for the start scene's one-off setup to have run
    // (BlitzHelper.startSceneRan), which the village reads as started.
    public void EnterVillageFirstTime()
    {
        StopTransition();
        m_Done = false;
        m_Transition = StartCoroutine(EnterWhenStarted());
    }

    private IEnumerator EnterWhenStarted()
    {
        while (!BlitzHelper.startSceneRan)
        {
            yield return null;
        }
        m_Transition = null;
        EnterVillage();
    }

    public void EnterVillage()
    {
        StopTransition();
        m_Done = false;
        Singleton<LoadingManager>.Instance.ShowBigLoad(() =>
        {
            GameStateManager.SetGameState(GameState.Village);
            m_Transition = StartCoroutine(LoadVillage());
        }, -1f, null, GameState.Village, GameMode.None);
    }

    // True once the village has been started (or its load failed).
    public bool IsDone()
    {
        return m_Done;
    }

    public void StopTransition()
    {
        if (m_Transition != null)
        {
            StopCoroutine(m_Transition);
            m_Transition = null;
        }
    }

    private IEnumerator LoadVillage()
    {
        // The village's menus and sprites (the event menus among them) are held before it starts.
        BundleListHandle villageBundles = MenusABM.Get().LoadBundleList(VillageManager.REQUIRED_BUNDLE_LIST, true);
        while (!villageBundles.IsDone())
        {
            yield return null;
        }
        BundleLevelHandle level = DMBundleUtil.LoadLevelAsync(VILLAGE_SCENE);
        if (level == null)
        {
            m_Done = true;
            m_Transition = null;
            yield break;
        }
        while (!level.IsDone())
        {
            yield return null;
        }
        // The scene's objects wake on the frame after it loads.
        while (VillageManager.Instance == null)
        {
            yield return null;
        }

        GameObject villageModel = DMBundleUtil.LoadAsset<GameObject>(VillageModelAssetHandler.VillageModelAssetName);
        VillageManager.Instance.StartInitialization(villageModel);
        m_Done = true;
        m_Transition = null;
    }
}
