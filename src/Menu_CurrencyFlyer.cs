using UnityEngine;
using System.Collections;

/// <summary>
/// This class is used to Play Shower of Currency that flies over to the Coin/Crown symbol in the store and Stamina
/// </summary>
public partial class Menu_CurrencyFlyer : GameMenu, IGameMenu
{
    //Server/Reward varibles
    ServerObjects.ServerObj_Response servResponse;

    menu_Shop shopParent;
    Transform parent;

    /// <summary>
    /// A null parent falls back to this menu's own transform, so the flyers always have somewhere
    /// to spawn.
    /// </summary>
    public void Setup(ServerObjects.ServerObj_Response servResponse, Transform parent = null)
    {
        //set our parent
        if (!parent)
        {
            this.parent = transform;
        }
        else
        {
            this.parent = parent;
        }

        //get our store menu
        shopParent = VillageManager.Instance.GetMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop);
        if (shopParent == null)
        {
            Debug.LogError("Shop Parent is missing!");
            CloseMenu();
        }

        //setup varibles
        this.servResponse = servResponse;

        //create our sprites
        CreateFlyingSprites();
    }

    private void CreateFlyingSprites()
    {

        // Currency takes precedence. The stamina and quick-loot flyers run only when curAdded is
        // null, and quick loot only when stamina is negative. A stamina value of 0 still counts as
        // a stamina change.
        if (servResponse.curAdded != null)
        {
            // Sprite count is amount / 30, clamped to 5..20 and then rounded. For example, 90
            // gives 5, 300 gives 10 and 1000 gives 20. Currency types other than coin and crystal
            // spawn nothing.
            for (int i = 0; i < servResponse.curAdded.Length; i++)
            {
                //Get the amount of Sprites we need to throw -based on amt added
                float amtToSpawn = Mathf.Clamp(servResponse.curAdded[i].amount / 30f, 5f, 20f);
                //---COINS
                if (servResponse.curAdded[i].currencyType == (int)LocalUser.CurrencyEnum.coins)
                {
                    SpriteFlyer.CreateFlyingCurrencySprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, parent, shopParent.FlySpriteAnchorCoin, Mathf.RoundToInt(amtToSpawn), servResponse.curAdded[i].currencyType);
                }
                //---CROWNS
                if (servResponse.curAdded[i].currencyType == (int)LocalUser.CurrencyEnum.crowns)
                {
                    SpriteFlyer.CreateFlyingCurrencySprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, parent, shopParent.FlySpriteAnchorCrown, Mathf.RoundToInt(amtToSpawn), servResponse.curAdded[i].currencyType);
                }
            }
        }
        //---Stamina Change
        else if (servResponse.stamina >= 0)
        {
            SpriteFlyer.CreateStaminaFlyingSprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, parent, shopParent.FlySpriteAnchorStamina, 5);
        }
        else if (servResponse.quickLootStamina > 0)
        {
            SpriteFlyer.CreateQuickLootStaminaFlyingSprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, parent, VillageManager.Instance.m_TargetQuickLoot.GetComponent<RectTransform>(), 5);
        }

        //start our coroutine to end this menu
        StartCoroutine(CloseThis());
    }

    /// <summary>
    /// The menu closes one second after the flyers are spawned, whatever the amount was.
    /// </summary>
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
