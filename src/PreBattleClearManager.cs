using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using UnityEngine;

// Takes the player into the battle that BattleInitData describes: under the big load it loads the
// battle scene from its bundle, then the map and the characters' models, and starts the scene's BattleManager with them and a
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
        // The intro battle comes straight from the start scene: its one-off setup runs to its end before the
        // battle scene takes its place (BlitzHelper.startSceneRan), as the village's first entry waits for it; the
        // battle tester's scene has loaded what its battle reads itself and runs no start scene.
        while (!BlitzHelper.startSceneRan && !BattleInitData.isBattleTest)
        {
            yield return null;
        }
        // The battle tester's picks all carry the temporary unit id (listItem_BattleTesterHeroSelect): each gets its
        // own (TEMP_UNIT_ID, TEMP_UNIT_ID - 1 ...), as the battle keys its characters and their models by unit id.
        if (BattleInitData.isBattleTest)
        {
            int unitID = Character.TEMP_UNIT_ID;
            foreach (Character character in BattleInitData.heroes.Concat(BattleInitData.enemies.SelectMany(wave => wave)))
            {
                character.unitID = unitID--;
            }
        }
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

        // The bundles the battle reads (the intro battle needs only its few), the map and the characters'
        // models: the battle is set up once they are in (or their loads have failed).
        BundleListHandle required = ABMs.Get(DMBundleUtil.ABM_MENUS).LoadBundleList(IntroTutorialManager.isIntroBattle ? BattleManager.TUTORIAL_REQUIRED_BUNDLE_LIST : BattleManager.REQUIRED_BUNDLE_LIST, false);
        BundleAssetHandle<GameObject> mapHandle = BattleInitData.map != null ? DMBundleUtil.LoadAssetAsync<GameObject>(BattleInitData.map.m_AssetName) : null;
        CharLoader charLoader = new CharLoader();
        charLoader.Initialize();
        List<BundleAssetHandle<GameObject>> models = new List<BundleAssetHandle<GameObject>>();
        foreach (Character character in BattleInitData.heroes.Concat(BattleInitData.enemies.SelectMany(wave => wave)).Concat(BattleInitData.enemyReinforcements.SelectMany(wave => wave)))
        {
            BundleAssetHandle<GameObject> model = character != null ? DMBundleUtil.LoadAssetAsync<GameObject>(character.resourceName) : null;
            if (model != null)
            {
                models.Add(model);
            }
        }
        while (!required.IsDone() || (mapHandle != null && !mapHandle.IsDone()) || models.Exists(model => !model.IsDone()))
        {
            yield return null;
        }

        GameObject mapPrefab = mapHandle != null ? mapHandle.GetAsset() : null;
        BattleManager.Instance().StartInitialization(mapPrefab, charLoader);
        m_Transitioning = false;
        m_Transition = null;
    }
}
