/*
 * Shows or hides this object when a shop message arrives. The object stays active when its
 * EnabledState is Always or matches the screen the message names.
 */
using UnityEngine;

public partial class EnableShopItemObject : MonoBehaviour
{
    public void ShopListMsg()
    {
        gameObject.SetActive(m_EnabledState == EnabledState.Always || m_EnabledState == EnabledState.ShopList);
    }

    public void ShopPreviewMenuMsg()
    {
        gameObject.SetActive(m_EnabledState == EnabledState.Always || m_EnabledState == EnabledState.ShopPreviewMenu);
    }
}
