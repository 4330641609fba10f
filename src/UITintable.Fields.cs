using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// The tint wanted and the one applied (white leaves colours as they are), the base colours of the
// graphics below, the group that carries the alpha, and the state of the running cross-fade and fade.
public partial class UITintable
{
    [SerializeField]
    private Color m_Tint = Color.white;
    [SerializeField]
    private bool m_ApplyTintToChildren;

    private Color m_CurrentTint = Color.white;
    private Dictionary<int, Color> m_BaseColors = new Dictionary<int, Color>();
    private CanvasGroup m_CanvasGroup;

    private bool m_CrossFading;
    private Color m_OriginTint;
    private Color m_DestinationTint;
    private float m_CrossFadeDuration;
    private float m_CrossFadeTimer;
    private UnityAction m_CrossFadeCompleteAction;

    private bool m_Fading;
    private float m_OriginAlpha;
    private float m_DestinationAlpha;
    private float m_FadeDuration;
    private float m_FadeTimer;
    private UnityAction m_FadeCompleteAction;
}
