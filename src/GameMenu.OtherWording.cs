using UnityEngine;

/// <summary>
/// Base class for all the menus in the game
/// This class calls the appropriate functions on the VillageManager to open and close the menu
/// </summary>
public partial class GameMenu : MonoBehaviour {
    public virtual void Initialize() {
    }

    public virtual void CloseMenu() {
        // When zooping out, the close call waits until the animation finishes; otherwise the menu
        // closes at once.
        if (zoopClosed) {
            ZoopAnimation.StartZoop(gameObject, false, delegate {
                VillageManager.Instance.CloseMenu(m_MenuType);
            });
        } else {
            VillageManager.Instance.CloseMenu(m_MenuType);
        }

        // The readout is refreshed right away, possibly before a delayed close has run.
        if (VillageManager.Instance != null) VillageManager.Instance.UpdateReadout();
    }

    public virtual void OpenMenu() {
        ZoopAnimation.StartZoop(gameObject, true);
    }

    // Use this function if you need your menu to do something after it's closed but before it gets destroyed
    public virtual void OnMenuClose() {
    }

    protected virtual void OnEnable() {
    }

    protected virtual void OnDisable() {
    }

    protected virtual void Update() {
        // Disable interactibility when this menu is zooping. This will effectively disable all the buttons on this menu.
        if (canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup != null) canvasGroup.interactable = !ZoopAnimation.CheckForZoop(gameObject);
    }

    public virtual void UpdateAfterRessuply() {
    }

    public virtual bool DestroyOnClose() {
        return true;
    }

    public virtual void OnEnterVillage() {
    }
}
