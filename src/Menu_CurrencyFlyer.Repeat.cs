/*
 * Plays a short reward animation for a server response: sprites burst from a parent transform and
 * fly to anchors on the shop menu, and the menu then closes itself one second later. Setup must
 * run first. It picks the parent, looks up the shop menu whose anchors are the targets, stores the
 * response and spawns the sprites. Only one kind of reward animates per call: currency entries win
 * over stamina, and stamina wins over quick-loot stamina.
 */
using System.Collections;
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;
using I2.Loc;

public partial class Menu_CurrencyFlyer : GameMenu, IGameMenu
{
    public void Setup(ServerObj_Response servResponse, Transform parent = null)
    {
        // Unity's object test treats a missing or destroyed transform as absent, and then the
        // menu's own transform is used.
        if (!parent)
        {
            this.parent = transform;
        }
        else
        {
            this.parent = parent;
        }
        
        shopParent = VillageManager.Instance.GetMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop);
        if (shopParent == null)
        {
            Debug.LogError("Shop Parent is missing!");
            CloseMenu();
        }

        this.servResponse = servResponse;
        CreateFlyingSprites();
    }

    private void CreateFlyingSprites()
    {
        if (servResponse.curAdded != null)
        {
            for (int i = 0; i < servResponse.curAdded.Length; i++)
            {
                // Sprite count is the amount divided by 30, kept between 5 and 20 and rounded: 300
                // gives 10, 30 gives 5, and 900 gives 20.
                float count = Mathf.Clamp(servResponse.curAdded[i].amount / 30f, 5f, 20f);
                if (servResponse.curAdded[i].currencyType == (int)LocalUser.UserResoureType.coins)
                {
                    SpriteFlyer.CreateFlyingCurrencySprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, parent, shopParent.FlySpriteAnchorCoin, Mathf.RoundToInt(count), servResponse.curAdded[i].currencyType);
                }
                if (servResponse.curAdded[i].currencyType == (int)LocalUser.UserResoureType.crowns)
                {
                    SpriteFlyer.CreateFlyingCurrencySprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, parent, shopParent.FlySpriteAnchorCrown, Mathf.RoundToInt(count), servResponse.curAdded[i].currencyType);
                }
            }
        }
        
        else if (servResponse.stamina >= 0f)
        {
            SpriteFlyer.CreateStaminaFlyingSprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, parent, shopParent.FlySpriteAnchorStamina, 5);
        }
        else if (servResponse.quickLootStamina > 0f)
        {
            SpriteFlyer.CreateQuickLootStaminaFlyingSprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, parent, VillageManager.Instance.m_TargetQuickLoot.GetComponent<RectTransform>(), 5);
        }

        // The close is scheduled whichever branch ran, including when nothing was spawned.
        StartCoroutine(CloseThis());

    }
    IEnumerator CloseThis()
    {
        yield return new WaitForSeconds(1f);
        CloseMenu();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }



}
