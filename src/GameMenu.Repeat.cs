/*
 * Base behaviour for village menus. Opening plays a zoop animation on the menu object. Closing
 * asks VillageManager to close the menu by its type, either at once or after a reverse zoop
 * finishes, and then refreshes the readout. Update keeps the menu's CanvasGroup non-interactable
 * while a zoop runs on it.
 */
using UnityEngine;



public partial class GameMenu : MonoBehaviour
{
    public virtual void Initialize()
    {
    }

    public virtual void CloseMenu()
    {
        // With zoopClosed set, the VillageManager close is deferred into the animation's
        // completion callback; otherwise it happens immediately.
        if (zoopClosed)
        {
            ZoopAnimation.StartZoop(base.gameObject, false, () => VillageManager.Instance.CloseMenu(m_MenuType));
        }
        else
        {
            VillageManager.Instance.CloseMenu(m_MenuType);
        }

        // The readout refresh runs right away, so with zoopClosed it happens before the deferred
        // close completes.
        if (VillageManager.Instance)
        {
            VillageManager.Instance.UpdateReadout();
        }
    }

    public virtual void OpenMenu()
    {
        ZoopAnimation.StartZoop(base.gameObject, true, null);
    }

    public virtual void OnMenuClose()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void Update()
    {
        // The CanvasGroup is fetched lazily and fetched again on every frame while none is found;
        // menus without one are simply left alone.
        if (canvasGroup == null)
            canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup != null)
            canvasGroup.interactable = !ZoopAnimation.CheckForZoop(base.gameObject);
    }

    public virtual void UpdateAfterRessuply()
    {
    }

    /// <summary>
    /// Returns true by default; subclasses override it to return something else.
    /// </summary>
    public virtual bool DestroyOnClose()
    {
        return true;
    }

    public virtual void OnEnterVillage()
    {
    }
}
