/*
 * Fetches PvP battle logs from the server and builds one scroll-list row per log, showing an
 * empty-state panel when there are none. The small loading indicator is hidden on every reply
 * path, and an unsuccessful or null reply closes the menu through the brawl manager.
 */
using DB;
using DG.Tweening;
using UnityEngine;

public partial class menu_PvpBattleLogs : GameMenu, IGameMenu{

    public void Setup()
    {
        // Clearing first keeps repeated Setup calls from stacking old rows under new ones.
        scrollBox.Clear();
        emptyListState.SetActive(false);
        ServerManager.Instance.SendMSG_pvpGetLogs((resp) => 
        {
            if (resp == null || (!resp.success))
            {
                LoadingManager.Instance.HideSmallLoad();
                BrawlManager.Instance.HandleNullBrawlResponse(CloseMenu);
                return;
            }

            battleLogs = resp.PVPLogs;
            if(battleLogs == null)
            {
                emptyListState.SetActive(true);
                LoadingManager.Instance.HideSmallLoad();
                return;
            }

            for (int i = 0;i < battleLogs.Length;i++)
            {
                var newItemObj = Instantiate(listItemPrefab);
                var newItem = newItemObj.GetComponent<listItem_PvpBattleLog>();
                // The index is passed so each row knows its position in battleLogs.
                newItem.Setup(battleLogs[i],this,i);
                var newItemRect = newItem.GetComponent<RectTransform>();
                scrollBox.AddItem(newItemRect);
                // Width is set after AddItem to match the scroll box, while the prefab's height is
                // kept.
                newItemRect.sizeDelta = new Vector2(scrollBox.GetComponent<RectTransform>().rect.width,newItemRect.sizeDelta.y);
            }

            // A null array returned early above, so this covers a zero-length array.
            emptyListState.SetActive(battleLogs.Length <= 0);
            LoadingManager.Instance.HideSmallLoad();

            DB.StoryDB.DoTutorialStoryIfNotDone("PvP Battle Logs");

        });



    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false, false, false, false);
        }
    }

}
