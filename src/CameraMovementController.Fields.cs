using UnityEngine;

// The battle camera's moves: a transition between two poses, a punch in and out, a look at a point,
// a cutscene's animation with its blends, a shake and a field of view blend; and the camera it
// drives, with the joints it hangs from.
public partial class CameraMovementController
{
    public partial class CameraTransition
    {
        public Core.SimpleTransform m_TransitionOrigin;
        public Core.SimpleTransform m_TransitionDestination;
        private float m_Timer;
        private float m_Duration;
        private AnimationCurve m_EaseCurve;
    }

    public partial class CameraPunch
    {
        private CameraTransition m_PunchIn;
        private CameraTransition m_PunchOut;
        private float m_HoldDuration;
        private float m_Timer;
    }

    public partial class CameraLookAt
    {
        private Transform m_LookAtTransform;
        private Vector3 m_LookAtPoint;
        private float m_Timer;
        private float m_Duration;
        private float m_BlendDuration;
    }

    public partial class CameraAnimation
    {
        private CutScene2 m_CutScene;
        private CameraTransition m_BlendIn;
        private CameraTransition m_BlendOut;
        private bool m_HasStarted;
    }

    public partial class CameraShake
    {
        private float m_Timer;
        private float m_Duration;
        private float m_Delay;
        private float m_Strength;
    }

    public partial class CameraFOVBlend
    {
        public float m_OriginFOV;
        public float m_TargetFOV;
        private float m_Timer;
        private float m_Duration;
        private AnimationCurve m_EaseCurve;
    }

    private static CameraMovementController s_Singleton;

    private Camera m_Camera;
    private Transform m_LookAtJoint;
    private Transform m_ShakeJoint;
    private CameraTransition m_Transition;
    private CameraPunch m_Punch;
    private CameraLookAt m_LookAt;
    private CameraAnimation m_Animation;
    private Core.SimpleTransform m_AnimationEndOrientation;
    private CameraShake m_Shake;
    private CameraFOVBlend m_FOVBlend;
    private float m_BaseFOV;
    private float m_CurrentFOV;
}
