using UnityEngine;
using UnityEngine.UI;

// The test's animation handlers, each with its graphics, delay and curves, and the time since start.
public partial class UIAnimatorTest
{
    public partial class UIAnimationHandler
    {
        public float m_Delay;
        public Outline m_Outline;
        public Text m_Text;
        public Image m_Image;
        public RectTransform m_RectTransform;
        public AnimationCurve m_AlphaCurve;
        public AnimationCurve m_ScaleXCurve;
        public AnimationCurve m_ScaleYCurve;
    }

    public UIAnimationHandler[] m_AnimationHandlers;

    private float m_Timer;
}
