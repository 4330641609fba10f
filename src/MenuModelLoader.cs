/*
 * Loads character prefabs from asset bundles for menus and builds scaled display copies of them
 * under a given anchor. Load3DModel stores a request and queues the class ID on a singleton that
 * is created on first use. Update starts a new bundle load only when no held handle is still
 * loading, and starts one per frame at most. Each class ID keeps one handle, which later requests
 * reuse. Update also completes each pending request whose handle is done, passing the built
 * holder, or null on failure or an inactive caller, to its callback, while Unload3DModel releases
 * a class's handle and silently drops that class's still-pending requests.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Core;
using Spine.Unity;

public partial class MenuModelLoader : MonoBehaviour
{
    /// <summary>
    /// Exact component types that StripGameComponents keeps; a subclass of a listed type does not
    /// match Contains and is destroyed.
    /// </summary>
    public static List<Type> IMPORTANT_COMPONENT_TYPES = new List<Type>() {
        typeof(BattleChar),
        typeof(ActionStateHandler),
        typeof(AlwaysFaceCamera),
        typeof(AlwaysMatchCameraRotation),
        typeof(Billboard),
        typeof(SkeletonAnimation),
    };
    /// <summary>
    /// Class IDs whose BattleChar skips RepositionOverRoot in SetupPrefab.
    /// </summary>
    public static int[] DONT_REPOSITION_CLASSIDS = new int[] {
        125,
        157,
        212
    };

    private static MenuModelLoader s_Singleton = null;
    /// <summary>
    /// Returns the existing loader or creates one; outside play mode Create refuses, so this
    /// returns null there.
    /// </summary>
    public static MenuModelLoader Instance()
    {
        if (s_Singleton != null)
        {
            return s_Singleton;
        }
        return Create();
    }

    /// <summary>
    /// Unlike Instance, never creates a loader, so callers can test whether one exists without
    /// making one.
    /// </summary>
    public static MenuModelLoader Get()
    {
        return s_Singleton;
    }

    public static MenuModelLoader Create()
    {
        if (s_Singleton != null || !Application.isPlaying)
        {
            return null;
        }
        // Create a new GameObject with the MenuModelLoader component.
        GameObject go          = new GameObject("MenuModelLoader");
        // AddComponent runs Awake right away, which stores the new component as the singleton
        // before it is returned.
        MenuModelLoader loader = go.AddComponent<MenuModelLoader>();
        return loader;
    }

    /// <summary>
    /// A second loader destroys its own GameObject and leaves the first as the singleton.
    /// </summary>
    void Awake()
    {
         if (s_Singleton != null)
         {
             Debug.LogError("CameraMovementController.Awake: Cannot have more than one camera movement controller.");
             GameObject.Destroy(gameObject);
             return;
         }
         s_Singleton = this;
    }

    private void LoadModelInteral(int classID,
                                  Transform parent,
                                  Vector3 localPosition,
                                  Quaternion localRotation,
                                  float baseScale,
                                  Camera characterCamera,
                                  GameObject callingGameObject,
                                  System.Action<GameObject> completeCallback = null,
                                  bool stripGameScripts = true,
                                  float maxHeight = -1.0f)
    {
        // An unknown class ID returns here without queuing anything and without invoking
        // completeCallback.
        GSCharacter character = GSCharacter.ByClassID(classID);
        if (character == null)
        {
            Debug.LogWarning(Str.Build("MenuModelLoader.LoadModelInteral() Invalid class ID ", classID.ToString()));
            return;
        }

        Debug.Log(Str.Build("MenuModelLoader.Load3DModel() character: ", character.classID.ToString(),
                            " caller: ", callingGameObject == null ? "null" : callingGameObject.name,
                            " anchor: ", parent == null ? "null" : parent.name));

        // The null placeholder makes Update's request loop wait for this class rather than drop
        // the request as unloaded.
        if (m_Handles.ContainsKey(classID) == false)
        {
            m_Handles.Add(classID, null);
        }
        // Every call enqueues, even for a class already loaded; Update skips entries whose handle
        // already holds an asset.
        m_Queue.Enqueue(classID);

        ModelCallback callback = new ModelCallback();
        callback.character = character;
        callback.parent = parent;
        callback.localPosition = localPosition;
        callback.localRotation = localRotation;
        callback.baseScale = baseScale;
        callback.characterCamera = characterCamera;
        callback.callingGameObject = callingGameObject;
        callback.completeCallback = completeCallback;
        callback.stripGameScripts = stripGameScripts;
        callback.maxHeight = maxHeight;

        // Reuses the first slot that Update cleared, so the list does not grow with each completed
        // request.
        bool added = false;
        for (int i = 0; i < m_CallbackList.Count; i++)
        {
            if (m_CallbackList[i] == null)
            {
                added = true;
                m_CallbackList[i] = callback;
                break;
            }
        }

        if (added == false)
        {
            m_CallbackList.Add(callback);
        }
    }

    void Update()
    {
        bool loading = false;
        // Any non-null handle that is not yet done blocks new loads for this frame.
        foreach (int key in m_Handles.Keys)
        {
            BundleAssetHandleAsync<GameObject> bundle = m_Handles[key];
            if (bundle == null)
            {
                continue;
            }

            if (bundle.IsDone() == false)
            {
                loading = true;
                break;
            }
        }

        if (loading == false)
        {
            // Entries for classes unloaded since they were queued are discarded. One new load is
            // started per frame at most, because of the break below.
            while (m_Queue.Count > 0)
            {
                int classID = m_Queue.Dequeue();
                if (m_Handles.ContainsKey(classID))
                {
                    // A class whose asset is already loaded keeps its handle. Otherwise the old
                    // handle is released and a fresh load replaces it.
                    if (m_Handles[classID] != null)
                    {
                        if (m_Handles[classID].GetAsset() != null)
                        {
                            continue;
                        }
                        m_Handles[classID].Unload();
                    }
                    // A handle that finished without an asset is also unloaded and reloaded here,
                    // which happens when a duplicate queue entry for that class remains.
                    m_Handles[classID] = DMBundleUtil.LoadAssetAsyncSlow<GameObject>(GSCharacter.ByClassID(classID).resourceName);
                    break;
                }
            }
        }

        // The count is taken before the loop, so requests appended during a callback wait for the
        // next frame.
        int count = m_CallbackList.Count;
        for(int i = 0; i < count; i++)
        {
            ModelCallback cb = m_CallbackList[i];
            if (cb == null)
            {
                continue;
            }

            // If not ready, we wait until next time.

            BundleAssetHandleAsync<GameObject> bundle = null;
            // A missing key means Unload3DModel removed the class; the request is dropped without
            // calling its callback.
            if (m_Handles.TryGetValue(cb.character.classID, out bundle) == false)
            {
                m_CallbackList[i] = null;
                continue;
            }

            // The load for this class has not been started from the queue yet.
            if (bundle == null)
            {
                continue;
            }

            if (bundle.IsDone() == false)
            {
                continue;
            }

            // The slot is cleared before the callback runs, so it can be reused whatever happens
            // next.
            m_CallbackList[i] = null;

            if (bundle.GetAsset() == null)
            {
                if (bundle.IsUnloaded())
                {
                    Debug.LogWarning("MenuModelLoader.Load3DModel() Handle was unloaded while still in use.");
                }
                Debug.LogError("MenuModelLoader.Load3DModel() Can't load prefab " + cb.character.resourceName);
                if (cb.completeCallback != null)
                {
                    cb.completeCallback(null);
                }
                continue;
            }

            // Requests whose caller was destroyed or deactivated while loading get null instead of
            // a model.
            if (cb.callingGameObject == null || cb.callingGameObject.activeInHierarchy == false)
            {
                Debug.LogWarning("parent is not active, ignoring 3d model loading");
                if (cb.completeCallback != null)
                {
                    cb.completeCallback(null);
                }
                continue;
            }

            Debug.Log(Str.Build("MenuModelLoader.Update() Completing callback: ", cb.character.classID.ToString(),
                                " caller: ", cb.callingGameObject == null ? "null" : cb.callingGameObject.name,
                                " anchor: ", cb.parent == null ? "null" : cb.parent.name));

            // Each request gets its own instance; the asset in the shared handle is only the
            // source.
            GameObject prefab = SetupPrefab(bundle.GetAsset(), cb.character.classID, cb.parent, cb.localPosition, cb.localRotation, cb.baseScale, cb.characterCamera, cb.callingGameObject, cb.stripGameScripts, cb.maxHeight);
            if (cb.completeCallback != null)
            {
                cb.completeCallback(prefab);
            }
        }
    }

    private void Unload3DModelInternal(int classID)
    {
        BundleAssetHandleAsync<GameObject> handle = null;
        if (m_Handles.TryGetValue(classID, out handle) == false)
        {
            return;
        }

        Debug.Log(Str.Build("MenuModelLoader.Unload3DModelInternal() Class ID: ", classID.ToString()));

        if (handle != null)
        {
            handle.Unload();
        }
        // Removing the key is what makes Update drop pending requests for this class.
        m_Handles.Remove(classID);
    }

    /// <summary>
    /// Checks Get first so that unloading never creates a loader.
    /// </summary>
    public static void Unload3DModel(int classID)
    {
        if (Get() != null)
        {
            Instance().Unload3DModelInternal(classID);
        }
    }

    /// <summary>
    /// Queues the request; the result arrives later through completeCallback from Update, never
    /// during this call.
    /// </summary>
    public static void Load3DModel(int classID,
                                   Transform parent,
                                   Vector3 localPosition,
                                   Quaternion localRotation,
                                   float baseScale,
                                   Camera characterCamera,
                                   GameObject callingGameObject,
                                   System.Action<GameObject> completeCallback = null,
                                   bool stripGameScripts = true,
                                   float maxHeight = -1.0f)
    {
        Instance().LoadModelInteral(classID, parent, localPosition, localRotation, baseScale, characterCamera, callingGameObject, completeCallback, stripGameScripts, maxHeight);
    }

    /// <summary>
    /// Builds a holder at localPosition and localRotation under parent, with the prefab instance at
    /// its origin, and returns the holder rather than the instance.
    /// </summary>
    public static GameObject SetupPrefab(GameObject prefab,
                                         int classID,
                                         Transform parent,
                                         Vector3 localPosition,
                                         Quaternion localRotation,
                                         float baseScale,
                                         Camera characterCamera,
                                         GameObject callingGameObject,
                                         bool stripGameScripts = true,
                                         float maxHeight = -1.0f)
    {
        if (prefab == null)
        {
            return null;
        }

        GameObject holder = new GameObject();
        holder.transform.SetParent(parent);
        holder.transform.localPosition = localPosition;
        holder.transform.localRotation = localRotation;

        GameObject renderer = GameObject.Instantiate<GameObject>(prefab);
        renderer.transform.SetParent(holder.transform);
        renderer.transform.localPosition = Vector3.zero;
        renderer.transform.localRotation = Quaternion.identity;

        // Center and scale the character so that they are about the same size as the one on map.
        BattleChar bc = renderer.GetComponent<BattleChar>();
        //RepositionOverRoot will move the model's midbody pivot (anipoint) to the root level.
        //This is used for reset data for prefabs made before this feature.
        if (bc != null && Array.Exists(DONT_REPOSITION_CLASSIDS, x => x == classID) == false)
        {
            // Moves the model's midbody pivot to root level for prefabs built before that pivot
            // existed.
            bc.RepositionOverRoot();
        }
        if (bc != null)
        {
            bc.characterCamera = characterCamera;
        }
        if (bc != null)
        {
            float size = 1.0f;

            // Height is the sum of the BattleChar's fixed lower and upper heights, not measured
            // from renderers.
            float height = bc.fixedLowerHeight + bc.fixedUpperHeight;

            // A negative maxHeight, the default -1, turns the height limit off.
            bool heightOk = maxHeight < 0 || height < maxHeight;
            if (heightOk)
            {
                float rating = bc.GetSizeRating();
                float targetRating = BattleChar.SIZE_RATING_PIVOT + (rating - BattleChar.SIZE_RATING_PIVOT) * BattleChar.SIZE_RATING_SCALER;
                // The size rating is moved relative to SIZE_RATING_PIVOT by SIZE_RATING_SCALER,
                // and the ratio of the new rating to the old one is multiplied by baseScale.
                size = targetRating / rating * baseScale;
            }
            else
            {
                // The limit overrides the rating and baseScale: a height of 4 with maxHeight 2
                // gives size 0.5.
                size = maxHeight / height;
            }                        

            // The scale is reset to one before FXUtil.Scale applies size. Models without a
            // BattleChar keep their prefab scale.
            holder.transform.localScale = Vector3.one;
            FXUtil.Scale(holder, size);
        }

        // For example, class 12 with prefab "Knight" gives "MenuModel_Knight_12".
        holder.name = "MenuModel_" + prefab.name + "_" + classID;

        SetupCamera(holder, characterCamera);

        //UI, adventure
        if (stripGameScripts)
        {
            // Stripping or the ShadowSnap removal runs after SetupCamera, so camera-facing scripts
            // are already assigned and are kept by the strip.
            StripGameComponents(holder);
        }
        else
        {
            // delete shadow snap object
            Transform gb = Util.FindInTransformChildren(holder.transform, "ShadowSnap");
            if (gb != null)
            {
                GameObject.Destroy(gb.gameObject);
            }
        }

        // Enable the parent if it was disabled.
        if (parent != null)
        {
            // Only the anchor itself is activated, not its parents.
            parent.gameObject.SetActive(true);
        }

        return holder;
    }

    // Set camera to event camera in all components that allow it
    public static void SetupCamera(GameObject modelObj, Camera camera)
    {
        AlwaysFaceCamera[] acs = modelObj.GetComponentsInChildren<AlwaysFaceCamera>();
        foreach (AlwaysFaceCamera ac in acs)
        {
            ac.m_Camera = camera;
        }
        
        AlwaysMatchCameraRotation[] amcrs = modelObj.GetComponentsInChildren<AlwaysMatchCameraRotation>();
        foreach(AlwaysMatchCameraRotation amcr in amcrs)
        {
            amcr.m_Camera = camera;
        }

        Billboard[] bbs = modelObj.GetComponentsInChildren<Billboard>();
        foreach (Billboard bb in bbs)
        {
            bb.m_Camera = camera;
        }
    }

    // Strip scripts that may interfere with the UI in all components
    public static void StripGameComponents(GameObject modelObj)
    {
        // Destroy is deferred, so removed components still exist until the end of the frame.
        MonoBehaviour[] bs = modelObj.GetComponentsInChildren<MonoBehaviour>();
        foreach (MonoBehaviour b in bs)
        {
            if (b != null && IMPORTANT_COMPONENT_TYPES.Contains(b.GetType()) == false)
            {
                GameObject.Destroy(b);
            }
        }

        Renderer[] rs = modelObj.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in rs)
        {
            // Keeps skinned mesh renderers and any renderer on an object that has a ParticleSystem
            // or SkeletonAnimation; other renderers, such as plain MeshRenderers, are destroyed.
            if(r.GetType() != typeof(SkinnedMeshRenderer) && r.GetComponent<ParticleSystem>() == null && r.GetComponent<SkeletonAnimation>() == null)
                GameObject.Destroy(r);
        }
    }

    /// <summary>
    /// Sets a uniform local scale of scale, reduced only when the model's unscaled height above its
    /// origin exceeds maxHeight.
    /// </summary>
    public static void ClampHeight(GameObject modelObj, float scale, float maxHeight)
    {
        float height = 0;
        Renderer[] rs = modelObj.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in rs)
        {
            if ((r.GetType() != typeof(SkinnedMeshRenderer)) && (r.GetType() != typeof(MeshRenderer)))
            {
                continue;
            }

            // Dividing by the current local y scale gives the height as if unscaled: a top 3 units
            // above the origin at scale 1.5 gives 2.
            float h = (r.bounds.max.y - modelObj.transform.position.y) / modelObj.transform.localScale.y;
            if (h > height)
            {
                height = h;
            }
        }

        float clampScale = 1.0f;
        // With no skinned or mesh renderers the height stays 0 and no clamping happens.
        if (height > maxHeight)
        {
            clampScale = Mathf.Clamp(maxHeight / height, 0.0f, 1.0f);            
        }

        Debug.LogWarning(">>> test renderer height: " + modelObj.name + " h: " + height + "  clampScale : " + clampScale + " maxh : " + maxHeight);
        // With a height of 2, a maxHeight of 1 and a scale of 2, clampScale is 0.5 and the local
        // scale becomes 1.
        modelObj.transform.localScale = clampScale * scale * Vector3.one;
    }

    private partial class ModelCallback
    {
        /// <summary>
        /// These defaults match the optional parameters of LoadModelInteral, which assigns every
        /// field explicitly anyway.
        /// </summary>
        public ModelCallback()
        {
            localPosition       = Vector3.zero;
            localRotation       = Quaternion.identity;
            stripGameScripts    = true;
            maxHeight           = -1.0f;
        }
    }
}
