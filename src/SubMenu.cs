/*
 * Base for village menus. While enabled, the menu sits on VillageManager's menu stack. CloseMenu
 * either plays a zoop animation with OnMenuClose as its callback, or calls OnMenuClose and
 * deactivates at once.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;

public partial class SubMenu : MonoBehaviour, IGameMenu
{

    [FormerlySerializedAs("zoopClosed")]
    [SerializeField]
    private bool                m_ZoopClosed = true;

    /// <summary>
    /// Overrides should call base so the stack registration still happens.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (VillageManager.Instance != null) {
            VillageManager.Instance.RegisterMenuToStack(this);
        }

    }

    protected virtual void OnDisable()
    {
        if (VillageManager.Instance != null) {
            VillageManager.Instance.DeregisterMenuToStack(this);
        }
    }

    public virtual void ChangeTopConfig()
    {
    }

	public virtual void CloseMenu()
	{
        if (m_ZoopClosed)
        {
            ZoopAnimation.StartZoop(this.gameObject, false, OnMenuClose);
        }
        else
        {
            OnMenuClose();
            gameObject.SetActive(false);
        }
    }

    public virtual void OnMenuClose()
    {
    }

	
}
