/*
 * Base behaviour for village menus. Closing hands the menu's type back to VillageManager, straight
 * away or after a closing zoop animation. While a zoop plays, Update makes the menu's CanvasGroup
 * non-interactive. Subclasses override the empty virtual hooks.
 */
using UnityEngine;

public partial class GameMenu : MonoBehaviour {

    [System.NonSerialized]
    public VillageManager.MenuType m_MenuType;

    protected CanvasGroup canvasGroup;

	public bool zoopClosed = true;

    virtual public void Initialize()
    {

    }

    virtual public void CloseMenu()
    {

		if(zoopClosed)
		{
	        ZoopAnimation.StartZoop(this.gameObject, false, () => VillageManager.Instance.CloseMenu(m_MenuType));
		}
		else
		{
			VillageManager.Instance.CloseMenu(m_MenuType);
		}

        // The readout refresh runs at once, even when the actual close waits for the zoop to
        // finish.
        if(VillageManager.Instance)
        {
            VillageManager.Instance.UpdateReadout();
        }
    }

    virtual public void OpenMenu()
    {

        ZoopAnimation.StartZoop(this.gameObject, true);

    }

    virtual public void OnMenuClose()
    {

    }
    
    virtual protected void OnEnable()
    {

    }

    virtual protected void OnDisable()
    {

    }

    virtual protected void Update()
    {

        // The CanvasGroup is looked up again each frame until one is found. A menu without one
        // simply skips the interactable toggle.
        if(canvasGroup == null)
        {
            canvasGroup = this.GetComponent<CanvasGroup>();
        }

        if(canvasGroup != null)
        {
            canvasGroup.interactable = !ZoopAnimation.CheckForZoop(this.gameObject);
        }
    }

    virtual public void UpdateAfterRessuply()
    {

    }

    virtual public bool DestroyOnClose()
    {
        return true;
    }

    virtual public void OnEnterVillage()
    {

    }
}
