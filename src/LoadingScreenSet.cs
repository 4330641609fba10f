/*
 * Cycles through a serialized list of loading-screen prefabs loaded from Resources, showing one at
 * a time as a child of this object. Start picks the first screen. UpdateScreen tears down the
 * previous screen's images, materials and children before it instantiates the next one. Update
 * switches screens once the current one's real-time deadline passes. Each LoadingScreen entry
 * carries its own duration, repeat permission and a seen flag that these methods share.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class LoadingScreenSet : MonoBehaviour
{
    private void Start()
    {
        // A negative m_StartIndex picks a random screen; with an empty set Range(0, 0) yields 0
        // and UpdateScreen returns early.
        this.m_Index = ((this.m_StartIndex < 0) ? UnityEngine.Random.Range(0, this.m_ScreenSet.Length) : this.m_StartIndex);
        this.UpdateScreen();
    }
    private void UpdateScreen()
    {
        if (this.m_ScreenSet.Length == 0)
        {
            return;
        }
        // The modulo keeps an out-of-range start index usable, e.g. m_StartIndex 5 with 3 screens
        // shows entry 2.
        LoadingScreenSet.LoadingScreen loadingScreen = this.m_ScreenSet[this.m_Index % this.m_ScreenSet.Length];
        RectTransform rectTransform = UnityEngine.Resources.Load<RectTransform>(loadingScreen.m_PrefabPath);
        // On a missing prefab the current screen and m_SwitchTime are left untouched.
        if (rectTransform == null)
        {
            Debug.LogError(Core.Str.Build("LoadingScreenSet.UpdateScreen() Could not find screen ", loadingScreen.m_PrefabPath));
            return;
        }
        // Textures of the old screen are unloaded explicitly before its components and children
        // go; Destroy is deferred to the end of the frame, while materials use DestroyImmediate.
        foreach (UnityEngine.UI.Image image in base.GetComponentsInChildren<UnityEngine.UI.Image>())
        {
            if (image.mainTexture != null)
            {
                UnityEngine.Resources.UnloadAsset(image.mainTexture);
            }
            UnityEngine.Object.Destroy(image);
        }
        foreach (UnityEngine.Renderer renderer in base.GetComponentsInChildren<UnityEngine.Renderer>())
        {
            foreach (UnityEngine.Material material in renderer.materials)
            {
                if (material.mainTexture != null)
                {
                    UnityEngine.Resources.UnloadAsset(material.mainTexture);
                }
                UnityEngine.Object.DestroyImmediate(material);
            }
        }
        IEnumerator enumerator = base.transform.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                Transform child = (Transform)enumerator.Current;
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
        finally
        {
            IDisposable disposable = enumerator as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
        UnityEngine.Resources.UnloadUnusedAssets();
        // Passing false keeps the prefab's own layout relative to this object instead of its world
        // position.
        RectTransform screenInstance = UnityEngine.Object.Instantiate<RectTransform>(rectTransform, base.transform, false);
        // Real time keeps the countdown running even when Time.timeScale changes; a duration of
        // zero or less keeps the screen indefinitely, since Update ignores a non-positive
        // m_SwitchTime.
        if (loadingScreen.m_Duration > 0f)
        {
            this.m_SwitchTime = Time.realtimeSinceStartup + loadingScreen.m_Duration;
        }
        else
        {
            this.m_SwitchTime = -1f;
        }
        // LoadingScreen is a class, so this flag is written to the array entry itself and persists
        // for Update's repeat check.
        loadingScreen.m_Seen = true;
    }
    private void Update()
    {
        if (this.m_SwitchTime <= 0f || Time.realtimeSinceStartup <= this.m_SwitchTime)
        {
            return;
        }
        // Starting at i = 1 skips the current screen and wraps in order: with 4 screens and index
        // 2 it tries 3, 0, 1. If none qualify or the account recovery popup is open, m_SwitchTime
        // stays expired and the search repeats next frame.
        for (int i = 1; i < this.m_ScreenSet.Length; i++)
        {
            int screenIndex = (this.m_Index + i) % this.m_ScreenSet.Length;
            LoadingScreenSet.LoadingScreen loadingScreen = this.m_ScreenSet[screenIndex];
            if (!loadingScreen.m_Seen || loadingScreen.m_AllowRepeat)
            {
                if (!SocialAccountRecovery.AccountRecoveryPopupOpen)
                {
                    this.m_Index = screenIndex;
                    this.UpdateScreen();
                    return;
                }
            }
        }
    }
    [Serializable]
    public partial class LoadingScreen
    {
        /// <summary>
        /// Defaults are an empty path, 15 seconds on screen and repeats allowed.
        /// </summary>
        public LoadingScreen()
        {
            this.m_PrefabPath = Core.Str.EMPTY;
            this.m_Duration = 15f;
            this.m_AllowRepeat = true;
        }
    }
}
