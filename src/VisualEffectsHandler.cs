/*
 * Manages visual effect prefabs attached to one battle character, with callers identifying each
 * request by an integer handle. Each prefab name maps to one VisualEffect that keeps a single
 * current instance shared by all of its handles; a new instance replaces the old one, which is
 * stopped and scheduled for destruction. Instantiation is throttled per effect, and the throttle
 * only clears while the owner keeps calling Update every frame. When an effect's last handle ends,
 * its instance is faded out through an Animator trigger or destroyed at once. Triggered requests
 * create fire-and-forget instances that are destroyed after their computed lifetime.
 */
using UnityEngine;
using System.Collections.Generic;

public class VisualEffectsHandler
{
    /// <summary>
    /// Starts at 0 and is shared across all effects, so each handle is unique within this handler;
    /// -1 is returned for failed requests.
    /// </summary>
    private int m_NextHandle;

    private BattleCharacter m_BattleCharacter;
    private HashSet<VisualEffect> m_VisualEffects = new HashSet<VisualEffect>();

    public VisualEffectsHandler(BattleCharacter battleCharacter)
    {
        m_BattleCharacter = battleCharacter;
    }

    /// <summary>
    /// Drives each effect's re-instantiation throttle; if this is not called, an effect that has
    /// instantiated once never instantiates again.
    /// </summary>
    public void Update()
    {
        foreach (VisualEffect ve in m_VisualEffects)
        {
            ve.Update();
        }
    }

    public GameObject GetVisualEffectInstance(int handle)
    {
        VisualEffect ve = GetVisualEffectByHandle(handle);

        if (ve == null)
        {
            return null;
        }

        return ve.GetCurrentInstance();
    }
    
    /// <summary>
    /// Returns -1 for an empty name or a prefab that fails to load; otherwise a new handle is
    /// registered even when the throttle suppresses a new instance, so it then shares the existing
    /// one.
    /// </summary>
    public int AddVisualEffectInstance(string prefabName, GSEffectType.PrefabPosition positioning)
    {
        if (Core.Str.IsEmpty(prefabName))
        {
            return -1;
        }

        VisualEffect ve = GetOrCreateVisualEffect(prefabName, positioning);

        if (ve == null)
        {
            return -1;
        }

        int handle = m_NextHandle++;

        ve.AddInstance(handle);

        return handle;
    }

    public int AddAnimatorVisualEffectInstance(string prefabName, GSEffectType.PrefabPosition positioning, int animatorEndTrigger, float animatorEndDuration)
    {
        if (Core.Str.IsEmpty(prefabName))
        {
            return -1;
        }
        
        VisualEffect ve = GetOrCreateAnimatorVisualEffect(prefabName, positioning, animatorEndTrigger, animatorEndDuration);

        if (ve == null)
        {
            return -1;
        }

        int handle = m_NextHandle++;

        ve.AddInstance(handle);

        return handle;
    }

    /// <summary>
    /// No handle is returned, so the instance cannot be ended by the caller; it is destroyed after
    /// its cleanup lifetime.
    /// </summary>
    public void AddTriggeredVisualEffectInstance(string prefabName, GSEffectType.PrefabPosition positioning)
    {
        if (Core.Str.IsEmpty(prefabName))
        {
            return;
        }

        VisualEffect ve = GetOrCreateVisualEffect(prefabName, positioning);

        if (ve == null)
        {
            return;
        }

        ve.AddTemporaryInstance();
    }

    /// <summary>
    /// Unknown or negative handles are ignored.
    /// </summary>
    public void EndVisualEffectInstance(int handle)
    {
        VisualEffect ve = GetVisualEffectByHandle(handle);

        if (ve != null)
        {
            ve.EndInstance(handle);
        }
    }

    private VisualEffect GetVisualEffect(int id)
    {
        foreach (VisualEffect ve in m_VisualEffects)
        {
            if (ve.m_ID == id)
            {
                return ve;
            }
        }

        return null;
    }

    private VisualEffect GetOrCreateVisualEffect(string prefabName, GSEffectType.PrefabPosition positioning)
    {
        // Effects are keyed by the name's hash, so every request with the same prefab name reuses
        // the first VisualEffect created for it, whether that one was created as an animator
        // effect or not.
        int id = prefabName.GetHashCode();

        // does the effect exist?
        foreach (VisualEffect ve in m_VisualEffects)
        {
            if (ve.m_ID == id)
            {
                return ve;
            }
        }

        // doesn't exist, create and add

        GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(prefabName);

        if (prefab == null)
        {
            return null;
        }

        VisualEffect newEffect = new VisualEffect(m_BattleCharacter, prefabName, id, prefab, positioning);

        m_VisualEffects.Add(newEffect);

        return newEffect;
    }
    
    private VisualEffect GetOrCreateAnimatorVisualEffect(string prefabName, GSEffectType.PrefabPosition positioning,
        int animatorEndTrigger, float animatorEndDuration)
    {
        int id = prefabName.GetHashCode();

        // does the effect exist?
        foreach (VisualEffect ve in m_VisualEffects)
        {
            // Unlike the plain lookup, this one only reuses an effect created as an animator
            // effect; otherwise it creates another with the same ID.
            if (ve.m_ID == id && ve.m_AnimatorVisualEffect)
            {
                return ve;
            }
        }

        // doesn't exist, create and add

        GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(prefabName);

        if (prefab == null)
        {
            return null;
        }

        VisualEffect newEffect = new VisualEffect(m_BattleCharacter, prefabName, id, prefab, positioning,
            animatorEndTrigger, animatorEndDuration);

        m_VisualEffects.Add(newEffect);

        return newEffect;
    }
    
    /// <summary>
    /// Negative handles, such as the -1 failure value, are rejected before searching.
    /// </summary>
    private VisualEffect GetVisualEffectByHandle(int handle)
    {
        if (handle < 0)
        {
            return null;
        }

        foreach (VisualEffect ve in m_VisualEffects)
        {
            if (ve.IsInstance(handle))
            {
                return ve;
            }
        }

        return null;
    }

    private class VisualEffect
    {
        /// <summary>
        /// An effect cannot create another instance until more than this time has passed since its
        /// last instantiation, so repeated requests within that window reuse the current instance.
        /// </summary>
        private static readonly float DONT_REINSTANTIATE_SECONDS = Core.Util.FramesToSeconds(3);
        private static readonly float MAX_CLEANUP_DURATION = 5f;

        private BattleCharacter m_BattleCharacter;
        private string m_Name = Core.Str.EMPTY;
        private GameObject m_Prefab;
        private GSEffectType.PrefabPosition m_Positioning = GSEffectType.PrefabPosition.MidMarker;
        private int m_AnimatorEndTrigger;
        private float m_AnimatorEndDuration;

        private GameObject m_CurrentInstance;

        private float m_DontReinstantiateTimer;

        /// <summary>
        /// Handles currently sharing the effect; the instance is only ended when this becomes
        /// empty.
        /// </summary>
        private HashSet<int> m_Handles = new HashSet<int>();
        /// <summary>
        /// Instances already scheduled for delayed destruction; entries are never removed, and
        /// Unity's null check skips already destroyed ones when they are destroyed early.
        /// </summary>
        private HashSet<GameObject> m_InstancesPendingCleanUp = new HashSet<GameObject>();

        private bool m_CanInstantiate = true;

        public VisualEffect(BattleCharacter battleCharacter, string visualEffectName, int id, GameObject visualEffectPrefab, GSEffectType.PrefabPosition positioning)
        {
            m_BattleCharacter = battleCharacter;

            m_Name = visualEffectName;
            m_ID = id;
            m_Prefab = visualEffectPrefab;
            m_Positioning = positioning;
            m_AnimatorVisualEffect = false;
        }

        public VisualEffect(BattleCharacter battleCharacter, string visualEffectName, int id, GameObject visualEffectPrefab, GSEffectType.PrefabPosition positioning,
            int animatorEndTrigger, float animatorEndDuration)
        {
            m_BattleCharacter = battleCharacter;

            m_Name = visualEffectName;
            m_ID = id;
            m_Prefab = visualEffectPrefab;
            m_Positioning = positioning;
            m_AnimatorVisualEffect = true;
            m_AnimatorEndTrigger = animatorEndTrigger;
            m_AnimatorEndDuration = animatorEndDuration;
        }

        public int m_ID { get; private set; }
        public bool m_AnimatorVisualEffect { get; private set; }

        public int GetID()
        {
            return m_ID;
        }

        public bool IsInstance(int handle)
        {
            return m_Handles.Contains(handle);
        }

        public GameObject GetCurrentInstance()
        {
            return m_CurrentInstance;
        }

        /// <summary>
        /// For example, adding handles 3 and 4 in the same frame creates one instance; the second
        /// call only records handle 4 because the throttle is still set. Ending 3 then leaves the
        /// instance alive, and ending 4 removes it.
        /// </summary>
        public void AddInstance(int handle)
        {
            m_Handles.Add(handle);
            if (m_CanInstantiate)
            {
                // there should only ever be one effect so go ahead and nuke the last instance
                StopVisualEffects(m_CurrentInstance);
                StartInstanceCleanUp(m_CurrentInstance);

                // then create a new instance
                m_CurrentInstance = Instantiate();
            }
        }

        /// <summary>
        /// The instance is scheduled for destruction straight away, so it lives only for its
        /// computed lifetime and is not the current instance.
        /// </summary>
        public void AddTemporaryInstance()
        {
            if (m_CanInstantiate)
            {
                // create a new instance, then start its cleanup
                GameObject instance = Instantiate();
                StartInstanceCleanUp(instance);
            }
        }

        public void EndInstance(int handle)
        {
            // Only the removal of the last remaining handle ends the effect; earlier removals just
            // shrink the handle set.
            if (RemoveHandle(handle))
            {
                // we can fully remove an instance

                if (m_CurrentInstance != null)
                {
                    if (m_AnimatorVisualEffect)
                    {
                        // these have a built in end to the effect (fade out, etc)

                        Animator anim = m_CurrentInstance.GetComponentInChildren<Animator>(true);

                        if (anim != null)
                        {
                            anim.SetTrigger(m_AnimatorEndTrigger);
                        }

                        // The instance stays alive for the configured duration so the end
                        // animation can play before destruction.
                        StartInstanceCleanUp(m_CurrentInstance, m_AnimatorEndDuration);
                    }
                    else
                    {
                        // destroy the current instance and any residual instances

                        if (m_CurrentInstance != null)
                        {
                            GameObject.Destroy(m_CurrentInstance);
                        }

                        m_InstancesPendingCleanUp.Add(null);

                        // Destroys scheduled instances now rather than waiting for their delayed
                        // destruction.
                        foreach (GameObject go in m_InstancesPendingCleanUp)
                        {
                            if (go != null)
                            {
                                GameObject.Destroy(go);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accumulates frame time only while throttled; the timer restarts from zero on each
        /// instantiation.
        /// </summary>
        public void Update()
        {
            if (!m_CanInstantiate)
            {
                m_DontReinstantiateTimer += Time.deltaTime;
                if (m_DontReinstantiateTimer > DONT_REINSTANTIATE_SECONDS)
                {
                    m_CanInstantiate = true;
                }
            }
        }

        private GameObject Instantiate()
        {
            GameObject instance = GameObject.Instantiate(m_Prefab);
            PositionVisualEffect(m_BattleCharacter, instance, m_Positioning);
            // Every instantiation, including temporary ones, starts the throttle.
            m_CanInstantiate = false;
            m_DontReinstantiateTimer = 0;

            return instance;
        }

        /// <summary>
        /// Returns true only when the handle was registered and the set is now empty; an unknown
        /// handle logs a warning and returns false, so nothing is ended.
        /// </summary>
        private bool RemoveHandle(int handle)
        {
            if (IsInstance(handle))
            {
                m_Handles.Remove(handle);

                return m_Handles.Count <= 0;
            }

            Debug.LogWarning("VisualEffectsHandler.VisualEffect: Trying to remove a handle which is not associated with the effect \"" + m_Name + "\".");
            return false;
        }

        private void StopVisualEffects(GameObject instance)
        {
            if (instance == null)
            {
                return;
            }

            ParticleSystem[] particleSystems = instance.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem ps in particleSystems)
            {
                ps.Stop();
            }
        }

        /// <summary>
        /// The delay comes from GameUtil.CalculateEffectLifetime, given the instance and the
        /// five-second constant.
        /// </summary>
        private void StartInstanceCleanUp(GameObject instance)
        {
            if (instance == null)
            {
                return;
            }

            StartInstanceCleanUp(instance, GameUtil.CalculateEffectLifetime(instance, MAX_CLEANUP_DURATION));
        }

        private void StartInstanceCleanUp(GameObject instance, float cleanUpDuration)
        {
            if (instance == null)
            {
                return;
            }

            // Destroy with a delay schedules destruction; recording the instance lets a later
            // EndInstance destroy it sooner.
            GameObject.Destroy(instance, cleanUpDuration);
            m_InstancesPendingCleanUp.Add(instance);
        }

        private void PositionVisualEffect(BattleCharacter battleCharacter, GameObject fxGameObject, GSEffectType.PrefabPosition positioning)
        {
            // Without a character the instance stays unparented where the prefab placed it.
            if (battleCharacter == null)
            {
                return;
            }

            BattleChar battleChar = battleCharacter.battleChar;

            switch (positioning)
            {
                case GSEffectType.PrefabPosition.Overhead:

                    // set our parent
                    fxGameObject.transform.SetParent(battleChar.transform);

                    // and let's position at the overhead point
                    fxGameObject.transform.position = battleChar.GetFixedOverheadPoint(BattleChar.OVER_OVERHEADPANEL_OFFSET);
                    // Overhead is the only case placed by world position; the other cases zero the
                    // local position under their parent.
                    fxGameObject.transform.localRotation = Quaternion.identity;
                    fxGameObject.transform.localScale = Vector3.one;

                    break;

                case GSEffectType.PrefabPosition.Transform:

                    // set our parent and use it's positions
                    fxGameObject.transform.SetParent(battleChar.transform);
                    fxGameObject.transform.localPosition = Vector3.zero;
                    fxGameObject.transform.localRotation = Quaternion.identity;
                    fxGameObject.transform.localScale = Vector3.one;

                    break;

                case GSEffectType.PrefabPosition.MidMarkerCameraFacing:

                    // set our parent and use it's offset
                    fxGameObject.transform.SetParent(battleChar.cameraFacingMidmarker);
                    fxGameObject.transform.localPosition = Vector3.zero;
                    fxGameObject.transform.localRotation = Quaternion.identity;
                    fxGameObject.transform.localScale = Vector3.one;

                    break;

                // Any other positioning value, MidMarker included, falls back to the character's
                // mid marker.
                default:

                    // the original and default setting for our effects
                    fxGameObject.transform.SetParent(battleChar.midMarker);
                    fxGameObject.transform.localPosition = Vector3.zero;
                    fxGameObject.transform.localRotation = Quaternion.identity;
                    fxGameObject.transform.localScale = Vector3.one;

                    break;
            }
        }
    }
}
