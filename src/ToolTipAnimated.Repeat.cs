/*
 * Each enable resets the menu's scale and its image tint to opaque white, then plays a 0.3-second
 * scale shake; CloseMenuFromBase calls the base CloseMenu.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Core;

public class ToolTipAnimated : GameMenu
{
    void OnEnable()
    {
        closingAnimPlaying = false;
        m_RectTransform.localScale = Vector3.one;
        m_RectTransform.GetComponent<Image>().color = new Color(1, 1, 1, 1);

        m_RectTransform.DOShakeScale(0.3f, 0.2f, 10, 90);
    }

    private void CloseMenuFromBase()
    {
        base.CloseMenu();
    }
}
