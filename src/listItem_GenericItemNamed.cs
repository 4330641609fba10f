/*
 * Builds a named variant of the generic list entry: an icon with backgrounds, plus a label that
 * holds either a quantity or a localized name. It has no factory methods and no bonus banner.
 * Setup fills the entry from an item, and SetupWithSpriteAndName from a raw sprite and a name.
 * Animate and Update play the same scale-and-fade entrance as listItem_GenericItem, with the same
 * timing constants.
 */
using UnityEngine;
using UnityEngine.UI;
using DB;

public partial class listItem_GenericItemNamed : MonoBehaviour
{
    private static readonly float ANIMATION_WAIT_TIME = 0.075f;
    private static readonly float TOTAL_ANIMATION_DURATION = 0.3f;
    private static readonly float ALPHA_ANIMATION_DURATION = 0.05f;

    /// <summary>
    /// Sprite lookup by ID with an img fallback, background handling and the "xN" or "min-max"
    /// label follow listItem_GenericItem.Setup. It does not store the item, and it does not touch
    /// any bonus banner.
    /// </summary>
    public void Setup(GSItem item, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false)
    {
        m_Img.SetSprite(ItemDB.LoadSpriteImageName(item.ID));
        if (m_Img.myImg.sprite == null)
        {
            m_Img.SetSprite(item.img);
        }

        // A null background field skips this branch, so the prefab may leave it unassigned.
        if (!showBackground && m_BackgroundImage != null)
            m_BackgroundImage.enabled = false;

        if (m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                m_AlternateBackground.enabled = true;
                m_BackgroundImage.enabled = false;
            }
            else
            {
                m_AlternateBackground.enabled = false;
            }
        }

        if (minAmount == maxAmount)
        {
            m_TxtQuantity.text = "x" + minAmount.ToString();
        }
        else
        {
            m_TxtQuantity.text = minAmount + "-" + maxAmount;
        }

        TooltipButton button = GetComponentInChildren<TooltipButton>();
        if (button != null)
        {
            if (TooltipButton.RequiresCustomKeyTooltip(item.category))
            {
                button.SetCustomTooltipForKey(item.ID, item.localizedDisplayName, item.localizedDisplayDescription, item.img);
            }
            else
            {
                button.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);
            }
        }
    }

    /// <summary>
    /// The quantity label holds the localized name instead of an amount. No tooltip is configured
    /// on this path.
    /// </summary>
    public void SetupWithSpriteAndName(string spritePath, string name, bool showBackground = true, bool useAlternateBG = false)
    {
        m_Img.SetSprite(spritePath);

        if (!showBackground && m_BackgroundImage != null)
            m_BackgroundImage.enabled = false;

        if (m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                m_AlternateBackground.enabled = true;
                m_BackgroundImage.enabled = false;
            }
            else
            {
                m_AlternateBackground.enabled = false;
            }
        }

        // The name is passed through LocUtil.Localize before display, so callers pass the value to
        // localize rather than the final text.
        m_TxtQuantity.text = LocUtil.Localize(name);
    }


    #region Icon animation
    /// <summary>
    /// The entrance only starts if the transform has this component. The timer reset means a
    /// repeated call restarts the animation from 3x scale and zero alpha.
    /// </summary>
    public static void Animate(Transform transform, AnimationCurve animationCurve)
    {
        listItem_GenericItemNamed listItem = transform.GetComponent<listItem_GenericItemNamed>();
        if (listItem == null)
            return;

        // In additional to the animation, we also want to ignore the bloop for a tad longer.
        if (transform.GetComponent<UIButtonBloop>() != null)
        {
            transform.GetComponent<UIButtonBloop>().ignoreOnInstantiateTime = 5f;
        }

        listItem.m_Animating = true;
        listItem.m_Timer = 0;

        listItem.m_AnimationCurve = animationCurve;
    }

    /// <summary>
    /// Scale follows the curve at elapsed time over 0.3 s, and alpha reaches 1 after 0.05 s. After
    /// 0.3 s the entry snaps to scale 1 and full alpha, fires the hit effect and stops.
    /// </summary>
    void Update()
    {
        if (!m_Animating)
            return;

        m_Timer += Time.deltaTime;
        float lerp = m_AnimationCurve.Evaluate(m_Timer / TOTAL_ANIMATION_DURATION);

        transform.localScale = Vector3.LerpUnclamped(Vector3.one * 3f, Vector3.one, lerp);
        m_Tint.SetAlpha(Mathf.Clamp01(m_Timer / ALPHA_ANIMATION_DURATION));

        if (m_Timer > TOTAL_ANIMATION_DURATION)
        {
            transform.localScale = Vector3.one;
            m_Tint.SetAlpha(1f);

            if (m_AnimationHitFX != null)
            {
                m_AnimationHitFX.SetActive(true);
            }

            m_Animating = false;
        }
    }
    #endregion //Icon animation
}
