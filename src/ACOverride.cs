/*
 * Base class for components that run a battle action for characters held by an override
 * ActionController. Its character and target properties read through that controller and yield
 * null when it is unset, while a separate controller stored by setAC is the one that starts the
 * action. Subclasses override the startAction coroutine, which here only logs. addBasicAddon waits
 * out a hit delay plus the addon's own delay, spawns the addon at a target, optionally pins it to
 * a named child and mirrors it when that character is flipped. Completion is exposed through
 * isOverrideCompleted.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public abstract partial class ACOverride : MonoBehaviour {
    [NonSerialized]
    public ActionController overrideActionController;

    //this ac is where the startAction is called
    protected ActionController ac;

    /// <summary>
    /// Starts false and is read by isOverrideCompleted; being protected, subclasses can change it.
    /// </summary>
    protected bool overrideCompleted = false;
    [NonSerialized]
    public bool playComboText = true;

    public GameObject character
    {
        get
        {
            if (overrideActionController == null)
            {
                return null;
            }
            else
            {
                return overrideActionController.character;
            }

        }
        // Assignment is silently dropped when no override controller is set.
        set
        {
            if (overrideActionController != null)
            {
                overrideActionController.character = value;
            }
        }
    }

    public List<GameObject> targetChars
    {
        get
        {
            if (overrideActionController == null)
            {
                return null;
            }
            else
            {
                return overrideActionController.targetChars;
            }
        }
    }

    public void setAC(ActionController ac)
    {
        this.ac = ac;
    }

    public virtual IEnumerator startAction(int targetIndex)
    {
        Debug.Log(this.name + " is starting action");
        yield break;
    }

    public delegate void doImmediateAction(int skillID, GameObject c, GameObject t);

    public bool HasTarget(GameObject target)
    {
        // A null target list counts as not containing the target instead of throwing.
        return targetChars?.Contains(target) ?? false;
    }

    protected IEnumerator addBasicAddon(ActionBasicAddon addon, float getHitDelay, Transform targetPos)
    {
        Transform attachTo = null;
        // An empty attachTo means the addon stays at targetPos with no parent. The child is looked
        // up before the wait.
        if (!addon.attachTo.Equals(string.Empty))
        {
            attachTo = findChildByName(addon.attachTo, targetPos);
        }


        // Example: hit delay 0.3 plus start delay 0.2 gives a 0.5 s wait. Sums at or below the
        // epsilon skip the wait, so the addon spawns on the same frame.
        float delay = getHitDelay + addon.startDelay;

        if (delay > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(delay);
        }

        ActionBasicAddon createdAddon = Instantiate(addon, targetPos.position, targetPos.rotation);
        if (attachTo != null && createdAddon != null)
        {
            // After parenting, zeroing the local position and rotation snaps the addon onto the
            // named child, replacing the pose it was spawned with.
            createdAddon.transform.parent = attachTo;
            createdAddon.gameObject.name = "actionAddon";

            createdAddon.transform.localPosition = Vector3.zero;
            createdAddon.transform.localEulerAngles = Vector3.zero;
        }

        // targetPos must carry a BattleChar component for the flip check.
        bool flip = targetPos.GetComponent<BattleChar>().wasCharFlipped();

        if (flip && createdAddon.flipIfCharFlipped)
        {
            // A 180 degree turn about Y plus a negated Z scale mirrors the effect, for example
            // scale (1,1,1) becomes (1,1,-1).
            createdAddon.transform.localEulerAngles = new Vector3(createdAddon.transform.localEulerAngles.x,
                createdAddon.transform.localEulerAngles.y + 180,
                createdAddon.transform.localEulerAngles.z);
            createdAddon.transform.localScale = new Vector3(createdAddon.transform.localScale.x,
                createdAddon.transform.localScale.y, createdAddon.transform.localScale.z * -1);
        }
    }

    /// <summary>
    /// Returns the first name match in the array from GetComponentsInChildren, which includes
    /// parent itself and skips inactive children. Returns null when nothing matches.
    /// </summary>
    private Transform findChildByName(string name, Transform parent)
    {
        Transform[] children = parent.GetComponentsInChildren<Transform>();
        for (int i = 0; i < children.Length; ++i)
        {
            if (children[i].name.Equals(name))
            {
                return children[i];
            }
        }
        return null;
    }


    public bool isOverrideCompleted()
    {
        return overrideCompleted;
    }
}
