/*
 * A menu that, each time it is enabled, resets its panel to full scale and an opaque white Image
 * colour, then plays a short DOTween scale shake (0.3 s, strength 0.2).
 */
using Core;
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
 
public class ToolTipAnimated : GameMenu
{
    #region Private Members

    bool closingAnimPlaying;

    #endregion

    #region Monobehaviour

    private void OnEnable()
    {
        closingAnimPlaying = false;
        m_RectTransform.localScale = Vector3.one;
        m_RectTransform.GetComponent<Image>().color = new Color(1, 1, 1, 1);
        m_RectTransform.DOShakeScale(0.3f, 0.2f, 10, 90f);
    }

    #endregion
     
    [SerializeField] private RectTransform m_RectTransform;
     

    IEnumerator TurnOffMenu()
    {
        base.CloseMenu();
        yield return true;
    }

}
