/*
 * Abstract base for friend submenus, with empty hooks for becoming active or inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;
using UnityEngine.EventSystems;

public abstract class submenu_FriendsBase : MonoBehaviour
{
    public virtual void OnBecameActive() { }
    public virtual void OnBecameInactive() { }
}
