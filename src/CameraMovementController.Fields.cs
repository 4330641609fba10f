using UnityEngine;

// CameraMovementController's fields (the methods are in CameraMovementController.cs).
public partial class CameraMovementController
{
    // A move of the camera from one orientation to another over m_Duration seconds.
    public partial class CameraTransition
    {
        public Core.SimpleTransform m_TransitionOrigin;
        public Core.SimpleTransform m_TransitionDestination;
        private float m_Timer;
        private float m_Duration;
        private AnimationCurve m_EaseCurve;
    }

    // In to the target, a hold, and back out.
    public partial class CameraPunch
    {
        private CameraTransition m_PunchIn;
        private CameraTransition m_PunchOut;
        private float m_HoldDuration;
        private float m_Timer;
    }

    // Turns the camera toward a point (relative to a transform, when there is one), blending in and out.
    public partial class CameraLookAt
    {
        private Transform m_LookAtTransform;
        private Vector3 m_LookAtPoint;
        private float m_Timer;
        private float m_Duration;
        private float m_BlendDuration;
    }

    // Follows a cut scene's camera, blending in to it and back out when it ends.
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

    // The camera hangs under the shake joint, under the look-at joint, under this object.
    private Camera m_Camera;
    private Transform m_LookAtJoint;
    private Transform m_ShakeJoint;

    private CameraTransition m_Transition;
    private CameraPunch m_Punch;
    private CameraLookAt m_LookAt;
    private CameraAnimation m_Animation;
    // Where the camera goes once the animation that is playing ends.
    private Core.SimpleTransform m_AnimationEndOrientation;
    private CameraShake m_Shake;
    private CameraFOVBlend m_FOVBlend;

    private float m_CurrentFOV;
    private float m_BaseFOV;
}
