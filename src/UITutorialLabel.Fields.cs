using UnityEngine;
using UnityEngine.UI;

// The label's text and fade target, and the timings it runs through (the methods are in
// UITutorialLabel.cs).
public partial class UITutorialLabel
{
    [SerializeField]
    private Text m_LabelText;
    [SerializeField]
    private CanvasGroup m_CanvasGroup;

    private RectTransform m_RectTransform;
    private float m_Delay;
    private float m_FadeInDuration;
    private float m_LingerDuration;
    private float m_FadeOutDuration;
    private float m_Timer;
}
