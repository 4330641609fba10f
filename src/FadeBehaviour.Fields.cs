using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// The fades running under a FadeBehaviour; for each target, the renderer slot it fades and the
// material saved to restore; for each fade, its colours and stage timings; and the running state of
// one fade.
public partial class FadeBehaviour
{
    private List<FadeInstance> m_CurrentFades = new List<FadeInstance>();
    private List<FadeInstance> m_FinishedFades = new List<FadeInstance>();

    public partial class FadeTarget
    {
        [SerializeField]
        private Renderer m_Renderer;
        [SerializeField]
        private int m_MaterialIndex;
        [SerializeField]
        private string m_FadeShader;
        private Material m_OriginalMaterial;
        private FadeBehaviour m_FadeBehaviour;
    }

    public partial class FadeDetails
    {
        public UnityEvent onComplete;
        [SerializeField]
        private Color m_IntermediateColor;
        [SerializeField]
        private Color m_EndColor;
        [SerializeField]
        private float m_Delay;
        [SerializeField]
        private float m_Stage1Duration;
        [SerializeField]
        private float m_Stage2Duration;
    }

    private partial class FadeInstance
    {
        private FadeTarget m_Target;
        private FadeDetails m_Details;
        private Color m_StartColor;
        private bool m_HighPriorityFade;
        private bool m_OneStageFade;
        private bool m_Stage1Complete;
        private float m_Timer;
    }
}
