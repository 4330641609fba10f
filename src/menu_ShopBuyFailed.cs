/*
 * Purchase-failure dialog whose Setup only activates its game object; the retry and
 * contact-support handlers each write an error log entry.
 */
using UnityEngine;

public class menu_ShopBuyFailed : GameMenu
{
    public void Setup() {
        this.gameObject.SetActive(true);
    }

    public void ButtonRetryPurchase() {
        Debug.LogError("this button does nothing");
    }

    public void ButtonContactSupport() {
        Debug.LogError("this button does nothing");
    }
}
