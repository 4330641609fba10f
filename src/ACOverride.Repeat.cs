/*
 * Exposes the character and target list of an override action controller, returning null when none
 * is set, and spawns effect addons on a target. addBasicAddon waits out the hit delay plus the
 * addon's start delay and instantiates the addon at the target transform. It can also parent the
 * addon to a named child found under that target, and mirrors it when the target character was
 * flipped. The base startAction coroutine only logs; subclasses override it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract partial class ACOverride : MonoBehaviour
{
    public GameObject character
    {
        get
        {
            if (overrideActionController == null)
            {
                return null;
            }

            return overrideActionController.character;
        }
        // Writes are dropped silently when no override controller is set.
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

            return overrideActionController.targetChars;
        }
    }

    public void setAC(ActionController ac)
    {
        this.ac = ac;
    }

    public virtual IEnumerator startAction(int targetIndex)
    {
        Debug.Log(this.name + " is starting action", null);
        yield break;
    }

    public bool HasTarget(GameObject target)
    {
        return targetChars != null && targetChars.Contains(target);
    }

    protected IEnumerator addBasicAddon(ActionBasicAddon addon, float getHitDelay, Transform targetPos)
    {
        Transform attachTo = null;
        // The child is looked up before the wait, so a matching child that appears during the
        // delay is not used.
        if (!addon.attachTo.Equals(String.Empty))
        {
            attachTo = findChildByName(addon.attachTo, targetPos);
        }
        float delay = getHitDelay + addon.startDelay;
        // Combined delays at or below the tolerance skip the wait, so the addon spawns without
        // waiting a frame.
        if (delay > (Core.Util.SUPER_LOW_PRECISION_EPSILON))
        {
            yield return new WaitForSeconds(delay);
        }
        ActionBasicAddon createdAddon = Instantiate(addon, targetPos.position, targetPos.rotation);
        if (attachTo != null && createdAddon != null)
        {
            createdAddon.transform.parent = attachTo;
            createdAddon.gameObject.name = "actionAddon";
            createdAddon.transform.localPosition = Vector3.zero;
            createdAddon.transform.localEulerAngles = Vector3.zero;
        }
        // Flipping turns the addon 180 degrees about its local y axis and negates its local z
        // scale; this needs a BattleChar on the target transform.
        if (targetPos.GetComponent<BattleChar>().wasCharFlipped() && createdAddon.flipIfCharFlipped)
        {
            createdAddon.transform.localEulerAngles = new Vector3(createdAddon.transform.localEulerAngles.x, createdAddon.transform.localEulerAngles.y + 180, createdAddon.transform.localEulerAngles.z);
            createdAddon.transform.localScale = new Vector3(createdAddon.transform.localScale.x, createdAddon.transform.localScale.y, createdAddon.transform.localScale.z * -1f);
        }
    }

    private Transform findChildByName(string name, Transform parent)
    {
        // GetComponentsInChildren includes the parent itself, so the parent can match too; the
        // first match in the returned order wins.
        foreach (Transform trans in parent.GetComponentsInChildren<Transform>())
        {
            if (trans.name.Equals(name))
            {
                return trans;
            }
        }
        return null;
    }

    public bool isOverrideCompleted()
    {
        return overrideCompleted;
    }
}
