using System;
using System.Collections;
using Core;
using UnityEngine;

// Takes the player into the battle that BattleInitData describes: under the big load it loads the
// battle scene from its bundle, then the map, and starts the scene's BattleManager with them and a
// CharLoader for the characters' models.
public class PreBattleClearManager : Singleton<PreBattleClearManager>
{
    // The battle scene, in the "scene_battle" bundle (BattleManager.BATTLE_SCENE_BUNDLE).
    private const string BATTLE_SCENE = "battle";

    public static event Action OnBattleTransitionStart;

    private Coroutine m_Transition;
    private bool m_Transitioning;

    public void EnterBattle()
    {
        if (m_Transition != null)
        {
            StopCoroutine(m_Transition);
            m_Transition = null;
        }
        m_Transitioning = true;
        if (OnBattleTransitionStart != null)
        {
            OnBattleTransitionStart();
        }
        Singleton<LoadingManager>.Instance.ShowBigLoad(() =>
        {
            GameStateManager.SetGameState(GameState.Battle);
            m_Transition = StartCoroutine(LoadBattle());
        }, -1f, null, GameState.Battle, BattleInitData.gameMode);
    }

    // True from EnterBattle until the battle's manager has been started (or the load failed).
    public bool IsTransitioning()
    {
        return m_Transitioning;
    }

    private IEnumerator LoadBattle()
    {
        BundleLevelHandle level = DMBundleUtil.LoadLevelAsync(BATTLE_SCENE);
        if (level == null)
        {
            m_Transitioning = false;
            m_Transition = null;
            yield break;
        }
        while (!level.IsDone())
        {
            yield return null;
        }
        // The scene's objects wake on the frame after it loads.
        while (BattleManager.Instance() == null)
        {
            yield return null;
        }

        GameObject mapPrefab = BattleInitData.map != null ? DMBundleUtil.LoadAsset<GameObject>(BattleInitData.map.m_AssetName) : null;
        CharLoader charLoader = new CharLoader();
        charLoader.Initialize();
        BattleManager.Instance().StartInitialization(mapPrefab, charLoader);
        m_Transitioning = false;
        m_Transition = null;
    }
}
