using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using DG.Tweening;

public partial class subMenu_ShopPacksScroller : MonoBehaviour
{
    public void Setup(GSStoreItems[] soArr)
    {
        itemCount = 0;
        foreach (Image i in selectionDots)
        {
            i.gameObject.SetActive(false);
        }

        //Check if user bought all the deals. If so display some special offers
        if (soArr == null || soArr.Length == 0)
        {
            Debug.Log("Missing store items or the user bought all the deals");
            // Default offers fill panels and dots in order, skipping a missing or imageless one, so
            // that list cannot hold more entries than there are shopItemPanels and selectionDots.
            for (int i = 0; i < defaultStoreObjIds.Length; i++)
            {
                GSStoreItems specialSO = DB.StoreDB.GetStoreItem(defaultStoreObjIds[i]);
                if (specialSO != null && specialSO.frontImage != null)
                {
                    Debug.Log("StoreObject Array item order = " + specialSO.order + " title " + specialSO.localizedDisplayName);

                    //Track the first pack visible. Scroller focuses on this one when swiped
                    if (itemCount == 0)
                    {
                        BlitzPlayerPrefs.SetInt("lastSeenStorePanelId", specialSO.ID);
                    }

                    itemCount++;
                    shopItemPanels[itemCount - 1].Setup(specialSO, true, VillageManager.TryGetMenu<menu_Shop>().BuyItem);
                    selectionDots[itemCount - 1].gameObject.SetActive(true);
                }
            }

            return;
        }

        int lastSeenId = BlitzPlayerPrefs.GetInt("lastSeenStorePanelId", 0);

        //Take max of three packs to setup and sort by item.Order
        soArr = soArr.OrderBy(x => x.order).Take(3).ToArray();
        Debug.Log("Sorted array of store front packs " + soArr);

        //If the last seen pack is the first one, swap it with the second so another pack leads
        int lastSeenIndex = Array.IndexOf(soArr, soArr.FirstOrDefault(x => x.ID == lastSeenId));

        // Only a stored pack sitting first is moved back one place, so each Setup opens on a pack
        // other than the one saved as last seen. When no pack matches, IndexOf returns -1 and the
        // order is left as sorted.
        if (lastSeenIndex == 0 && soArr.Length > 1)
        {
            GSStoreItems temp = soArr[0];
            soArr[0] = soArr[1];
            soArr[1] = temp;
        }

        //and setup the items
        for (int i = 0; i < soArr.Length; i++)
        {
            // A null or imageless entry is skipped and takes no panel, so active panels fill
            // indices 0 to itemCount - 1, matching the wrapping in ShiftTargetPanel.
            if (soArr[i] != null && soArr[i].frontImage != null)
            {
                shopItemPanels[itemCount].Setup(soArr[i], true, VillageManager.TryGetMenu<menu_Shop>().BuyItem);
                selectionDots[itemCount].gameObject.SetActive(true);
                itemCount++;
                Debug.Log("shopItemPanel " + i + " setup as " + soArr[i].name
                    + " visible: " + soArr[i].visible + " hide key: " + soArr[i].hideKey
                    + "req key: " + soArr[i].reqKey + " hide Store Item ID: " + soArr[i].hideStoreItemID);
            }
        }
        Debug.Log("Post shopItemPanels setup array" + soArr);

    }

    public void ItemSelected(listItem_Shop lsi)
    {
        // A tap that ends a swipe must not also count as a purchase.
        if (isSwiping)
        {
            return;
        }

        BloopAnimation.StartBloop(lsi.gameObject);
        lsi.Button_buy();
    }

    //Increment shopItemPanlel index and swap panles in and out
    private void ShiftTargetPanel(char direction)
    {
        // Only the outgoing tween clears isSliding, so input during a slide is dropped rather than
        // queued.
        if (isSliding)
        {
            return;
        }

        // With one pack or none there is nothing to slide to, and it also keeps the modulo wrap
        // below from ever resolving to the same index.
        if (itemCount <= 1)
        {
            return;
        }

        // Resetting the timer here means a manual swipe postpones the next automatic slide by a
        // full six seconds.
        autoSlideTime = 0;

        int prevTargetIndex = selectedIndex;
        if (direction == 'r')
        {
            selectedIndex--;
        } else if (direction == 'l')
        {
            selectedIndex++;
        }

        // The index wraps, so it always lands between 0 and itemCount - 1.
        if (selectedIndex >= itemCount)
        {
            selectedIndex = 0;
        } else if (selectedIndex < 0)
        {
            selectedIndex = (itemCount - 1);
        }

        if (prevTargetIndex != selectedIndex)
        {
            // The incoming panel starts on the side the swipe moves away from, and the outgoing
            // panel leaves toward the mirrored position.
            float offScreenLocation = direction == 'l' ? panelSlideEndPosX : -562f;

            isSliding = true;

            //Track the first pack visible. Scroller focuses on this one when swiped
            BlitzPlayerPrefs.SetInt("lastSeenStorePanelId", shopItemPanels[selectedIndex].m_StoreObj.ID);

            //close prevTargetIndex Panel
            shopItemPanels[prevTargetIndex].GetComponent<RectTransform>().DOAnchorPos(new Vector2(-offScreenLocation, yAxisCentering), slideTime).OnComplete(() => 
            {
                isSliding = false;
            });

            //teleport new selected panel to the ingress side then slide it in
            shopItemPanels[selectedIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(offScreenLocation, yAxisCentering);

            //start new target panel coming in
            shopItemPanels[selectedIndex].GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, yAxisCentering), slideTime);

            //Set Selection dot lighting
            selectionDots[prevTargetIndex].color = new Color(1,1,1, 0.4f);
            selectionDots[selectedIndex].color = Color.white;
        }
    }

    private float autoSlideTime = 0;
    void Update()
    {
        autoSlideTime += Time.deltaTime;

        if (autoSlideTime >= 6f)
        {
            if (itemCount > 0)
            {
                autoSlideTime = 0;

                //Auto scroll to the next panel
                ShiftTargetPanel('l');
            }
        }
    }

    public void MenuSwipped(BaseEventData baseData)
    {
        PointerEventData baseEvent = (PointerEventData)baseData;
        Vector2 moveV = baseEvent.delta;
        // A leftward drag has a negative delta, which moves to the next pack just as the automatic
        // slide does.
        if (moveV.x < 0)
        {
            //Scroll to the right
            ShiftTargetPanel('l');
        }
        else if (baseEvent.delta.x > 0)
        {
            //Scroll to the left
            ShiftTargetPanel('r');
        }

        // The flag is cleared only after the shift, so ItemSelected firing during the same gesture
        // still sees a swipe.
        isSwiping = false;
    }

    public void MenuSwipeStart(BaseEventData gesture)
    {
        isSwiping = true;
    }
}
