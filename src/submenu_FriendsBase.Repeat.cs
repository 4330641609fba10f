/*
 * Base for friends tabs, with empty activation hooks that subclasses override.
 */
using UnityEngine;
using UnityEngine.UI;


public abstract class submenu_FriendsBase : MonoBehaviour
{
    public virtual void OnBecameActive()
    {
    }

    public virtual void OnBecameInactive()
    {
    }
}
