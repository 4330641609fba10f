/*
 * Shows a strong or a weak damage indicator from a damage multiplier, playing each one's Spine
 * intro animation and then its loop. Awake hides both, and GetTutorialAffinityAnchor turns the
 * strong indicator's position into canvas units.
 */
using Spine.Unity;
using UnityEngine;
using Core;

public partial class DMStrongWeakIndicators : MonoBehaviour
{
    public void ShowBonusDamageEffect(float damgeModifier)
    {
        // A multiplier within EPSILON of 1 counts as neutral; for example, 1.5 shows strong, 0.5
        // shows weak, and 1.0 hides both.
        var isStrong = damgeModifier > 1f + Util.EPSILON;
        var isWeak = damgeModifier < 1f - Util.EPSILON;

        if (m_StrongIndicator != null)
        {
            m_StrongIndicator.SetActive(isStrong);
            // Checked after SetActive so the animation only plays when the indicator is shown;
            // each call restarts the intro.
            if (m_StrongIndicator.activeSelf)
            {
                var skeletonGraphic = m_StrongIndicator.GetComponentInChildren<SkeletonGraphic>(true);

                // Play StrongIn and StrongLoop
                if (skeletonGraphic != null && skeletonGraphic.AnimationState != null)
                {
                    // On track 0 the intro plays once, and the loop is queued right after it with
                    // no delay and repeats.
                    skeletonGraphic.AnimationState.SetAnimation(0, "Green_In", false);
                    skeletonGraphic.AnimationState.AddAnimation(0, "Green_Loop", true, 0);
                }
            }
        }

        if (m_WeakIndicator != null)
        {
            m_WeakIndicator.SetActive(isWeak);
            if (m_WeakIndicator.activeSelf)
            {
                var skeletonGraphic = m_WeakIndicator.GetComponentInChildren<SkeletonGraphic>(true);

                // Play WeakIn and WeakLoop
                if (skeletonGraphic != null && skeletonGraphic.AnimationState != null)
                {
                    skeletonGraphic.AnimationState.SetAnimation(0, "Red_In", false);
                    skeletonGraphic.AnimationState.AddAnimation(0, "Red_Loop", true, 0);
                }
            }
        }
    }

    public void ClearBonusDamageEffects()
    {
        // Unlike ShowBonusDamageEffect, this assumes both indicators are assigned.
        m_StrongIndicator.SetActive(false);
        m_WeakIndicator.SetActive(false);
    }

    public Vector2 GetTutorialAffinityAnchor()
    {
        RectTransform rect = m_StrongIndicator.transform as RectTransform;
        // The screen-space center is taken as a fraction of the screen and scaled by the canvas
        // resolution; for example, x 540 on a 1080-wide screen with a 1920-wide canvas gives 960.
        // The Vector3 built below converts to the Vector2 result.
        Rect screenRect = Util.ScreenRectForRectTransform(rect, null);
        Vector2 canvasResolution = Util.GetCanvasResolution(rect);
        Vector2 appPosition = screenRect.center;
        return new Vector3(
            (appPosition.x / Screen.width) * canvasResolution.x,
            (screenRect.center.y / Screen.height) * canvasResolution.y);
    }

    private void Awake()
    {
        ClearBonusDamageEffects();
    }
}
