/*
 * Animator state behaviour that keeps addon effects running on the owning BattleChar while the
 * state is active. On entering, it builds one handler per non-null prefab. On each update, every
 * handler spawns its addon after the start delay and spawns it again once that addon is gone. On
 * exit, live addons are destroyed and the handlers cleared. The animator captured on entry drives
 * all updates.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoopAddonOnBattleChar : StateMachineBehaviour
{
    public ActionBasicAddon[] m_AddonPrefabs = new ActionBasicAddon[0];

    private Animator m_Animator;
    private List<AddonHandler> m_AddonHandlers = new List<AddonHandler>();


    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        var gameObject = animator.GetComponentInParent<BattleChar>().gameObject;

        if (gameObject == null)
        {
            return;
        }

        foreach(var addon in m_AddonPrefabs)
        {
            if(addon == null)
            {
                // A null prefab is logged and removed from the array so later entries don't log it
                // again. The foreach keeps iterating the array it started with.
                Debug.LogError(animator.runtimeAnimatorController.name + "." + GetType().Name + ".OnStateEnter: " + "Addon is null.");

                var addons = new List<ActionBasicAddon>(m_AddonPrefabs);
                addons.Remove(addon);
                m_AddonPrefabs = addons.ToArray();
                continue;
            }

            m_AddonHandlers.Add(new AddonHandler(addon));
        }

        m_Animator = animator;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach(var addonHandler in m_AddonHandlers)
        {
            addonHandler.DestroyAddon();
        }

        // Clearing makes each entry start with fresh handlers and timers; otherwise handlers would
        // pile up across entries.
        m_AddonHandlers.Clear();
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        OnStateUpdate();
    }

    /// <summary>
    /// Not Unity's OnStateUpdate override signature; the override above calls it each frame.
    /// </summary>
    private void OnStateUpdate()
    {
        if(m_AddonHandlers != null)
        {
            foreach (var addonHandler in m_AddonHandlers)
            {
                addonHandler.Update(m_Animator);
            }
        }
    }


    private class AddonHandler
    {
        private ActionBasicAddon m_AddonPrefab;
        private ActionBasicAddon m_Addon;
        /// <summary>
        /// Seconds since the handler last started waiting to spawn.
        /// </summary>
        private float m_Timer;
        private bool m_Active;


        public AddonHandler(ActionBasicAddon prefab)
        {
            m_AddonPrefab = prefab;
        }


        public void DestroyAddon()
        {
            if(m_Addon != null)
            {
                GameObject.Destroy(m_Addon.gameObject);
            }
        }


        public void Update(Animator animator)
        {
            m_Timer += Time.deltaTime;
            // Example: with startDelay 0.5 and ttl 2, the addon spawns after 0.5 s and removes
            // itself about 2 s later. The handler then resets and spawns again 0.5 s after that,
            // so one cycle takes about 2.5 s.
            if (!m_Active && m_Timer > m_AddonPrefab.startDelay)
            {
                m_Addon = addBasicAddon(m_AddonPrefab, animator.GetComponentInParent<BattleChar>().gameObject.transform);
                m_Active = true;
            }

            // Unity compares destroyed objects as null, so this catches expiry by ttl or any
            // outside destroy.
            if(m_Active && m_Addon == null)
            {
                m_Timer = 0;
                m_Active = false;
            }
        }

        private ActionBasicAddon addBasicAddon(ActionBasicAddon addon, Transform targetPos)
        {
            Transform attachTo = null;
            if (!addon.attachTo.Equals(string.Empty))
            {
                attachTo = findChildByName(addon.attachTo, targetPos);
            }

            // The start delay is handled by the timer, so this spawns immediately and applies no
            // flip.
            ActionBasicAddon createdAddon = GameObject.Instantiate(addon, targetPos.position, targetPos.rotation);
            if (attachTo != null && createdAddon != null)
            {
                createdAddon.transform.parent = attachTo;
                createdAddon.transform.localPosition = Vector3.zero;
                createdAddon.transform.localEulerAngles = Vector3.zero;
            }

            return createdAddon;
        }

        private Transform findChildByName(string name, Transform parent)
        {
            var children = parent.GetComponentsInChildren<Transform>();
            for (int i = 0; i < children.Length; ++i)
            {
                if (children[i].name.Equals(name))
                {
                    return children[i];
                }
            }
            return null;
        }
    }
}
