/*
 * Shows a set of titans as 3D models, each drawn by its own camera into a raw image, so the player
 * can choose or select a titan. Setup sets the mode on the list items and starts loading one model
 * per titanValues entry. It makes the canvas visible once every model has loaded, and a coroutine
 * fills the raw images after the frame ends. A choice closes this menu and passes the id to the
 * guild hub if it is open. Closing destroys the models, unloads them and deactivates their
 * cameras.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;

public partial class menu_GuildGods : GameMenu, IGameMenu
{
    [Serializable]
    public partial class PositionData
    {
        
    }

    public menu_GuildGods()
    {
        loadedGods = new List<GameObject>();
        godListItems = new List<GodListItem>();        
    }

    public void ChooseTitanClick(int id)
    {
        // This menu closes first; the hub is asked to load the titan only if it is open at that
        // point.
        CloseMenu();

        if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildHub))
        {
            menu_GuildHub menu = VillageManager.Instance.GetMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub);
            menu.LoadTitan(id);
        }
    }

    IEnumerator WaitAFrame()
    {
        yield return new WaitForEndOfFrame();

        // rawImages and rawImageRects are indexed alongside titanValues, and each texture uses the
        // same id string as the camera key in Setup, sized from its rect after the end-of-frame
        // wait.
        for (int i = 0; i < titanValues.Length; i++)        
        {            
            rawImages[i].texture = CameraManager.Instance.MakeRenderTexture(titanValues[i].id.ToString(), (int)rawImageRects[i].rect.width, (int)rawImageRects[i].rect.height, 24);
        }
    }

    public void Setup(bool create, int currentSelected)
    {
        StartCoroutine(WaitAFrame());

        float allScale = 1f;
        
        int modelLoadCount = 0;
        for (int i = 0; i < titanValues.Length; i++)
        {
            PositionData data = titanValues[i];
            if (create)
            {
                // godListItems must hold at least as many items as titanValues, since it is
                // indexed by the same i.
                godListItems[i].Initialize(currentSelected, GodListItem.State.chooseTitan);
            }
            else
            {
                godListItems[i].Initialize(currentSelected, GodListItem.State.selectTitan);
            }            

            LoadingManager.Instance.HideSmallLoad(null);
            MenuModelLoader.Load3DModel(data.id, null, data.pos, Quaternion.Euler(data.rot), allScale, CameraManager.Instance.GetCamera(data.id.ToString()), gameObject, (go) =>
            {
                if (go)
                {
                    Core.Util.SetLayer(go, LayerMask.NameToLayer("character layer"), true);
                    loadedGods.Add(go);
                    go.transform.localScale = data.scale;
                    // Only loads that return an object are counted, so if any model fails, the
                    // count never reaches the total and the canvas alpha is not set to 1 here.
                    modelLoadCount++;
                    if (modelLoadCount == titanValues.Length)
                    {
                        //All models are loaded, turn on menu
                        canvasGroup.alpha = 1f;
                        LoadingManager.Instance.HideSmallLoad(null);
                    }
                }
            }, false, -1f);            
        }
    }    

    public void Close()
    {
        CloseMenu();
    }

    public override void OnMenuClose()
    {
        base.OnMenuClose();
        foreach (GameObject go in loadedGods)
        {
            // Instances are destroyed before Unload3DModel releases each titan id, and cameras are
            // deactivated by the same id strings used in Setup.
            UnityEngine.Object.Destroy(go);
        }
        loadedGods.Clear();

        for (int i = 0; i < titanValues.Length; i++)
        {
            MenuModelLoader.Unload3DModel(titanValues[i].id);
            if (CameraManager.Instance != null)
            {
                CameraManager.Instance.DeactivateCamera(titanValues[i].id.ToString());
            }
        }
    }
    
    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}
