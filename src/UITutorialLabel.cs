/*
 * Spawns a tutorial label from a prefab, placed at an anchor and offset and holding localized
 * upper-case text. It then fades the label in, holds it, fades it out and destroys it, on a
 * timeline measured from creation.
 */
using UnityEngine;

public partial class UITutorialLabel : MonoBehaviour
{
    public static UITutorialLabel StartTutorialLabel(UITutorialLabel prefab, Transform parent, TutorialLabelData data)
    {
        UITutorialLabel instance = Instantiate(prefab);
        instance.gameObject.SetActive(true);
        instance.transform.SetParent(parent, false);
        instance.transform.SetAsLastSibling();
        instance.m_RectTransform = instance.GetComponent<RectTransform>();
        instance.m_RectTransform.anchorMin = data.anchor;
        instance.m_RectTransform.anchorMax = data.anchor;
        instance.m_RectTransform.anchoredPosition = data.position;
        instance.m_CanvasGroup.alpha = 0.0f;
        LocUtil.LocalizeAndAssignText(instance.m_LabelText, I2.Loc.Localize.TermModification.ToUpper, data.text);
        instance.m_Delay = data.delay;
        instance.m_FadeInDuration = data.fadeIn;
        instance.m_LingerDuration = data.linger;
        instance.m_FadeOutDuration = data.fadeOut;
        instance.m_Timer = 0.0f;

        return instance;
    }

    /// <summary>
    /// Each phase's length is subtracted in turn. With delay 1, fade-in 0.5, linger 2 and fade-out
    /// 0.5, alpha is 0.5 at 1.25 s and 1 from 1.5 s. It is 0.5 again at 3.75 s, and from 4 s the
    /// object is destroyed. A zero-length phase is skipped, since the timer is never below zero
    /// there.
    /// </summary>
    private void Update()
    {
        m_Timer += Time.deltaTime;
        float timer = m_Timer;

        if (timer < m_Delay)
        {
            return;
        }
        timer -= m_Delay;

        float alpha = Mathf.Clamp01(timer / m_FadeInDuration);
        if (timer < m_FadeInDuration)
        {
            m_CanvasGroup.alpha = alpha;
            return;
        }
        timer -= m_FadeInDuration;

        if (timer < m_LingerDuration)
        {
            m_CanvasGroup.alpha = 1.0f;
            return;
        }
        timer -= m_LingerDuration;

        alpha = 1.0f - Mathf.Clamp01(timer / m_FadeOutDuration);
        if (timer < m_FadeOutDuration)
        {
            m_CanvasGroup.alpha = alpha;
            return;
        }

        Destroy(gameObject);
    }
}
