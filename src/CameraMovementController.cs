/*
 * Drives one scene camera through a singleton controller that reparents the camera under two child
 * joints. The controller's own transform carries transitions, punches and cutscene animations, the
 * LookAt joint carries look-at rotations, and the Shake joint carries shake offsets. Each effect
 * is a nested class that advances a timer in Update and returns a pose from CalculateOrientation.
 * Update advances every active effect and then UpdateOrientation applies them in a fixed order, so
 * later effects override or layer on earlier ones. Start methods call UpdateOrientation at once so
 * the new effect shows on the same frame. FOV changes are written straight into the projection
 * matrix.
 */
using UnityEngine;

public partial class CameraMovementController : MonoBehaviour
{
    // -------------------------------------------------------------------------------------------------------------- //
    public static CameraMovementController Instance()
    {
        if (s_Singleton != null)
        {
            return s_Singleton;
        }

        // Create returns null outside play mode, so Instance can still return null in the editor.
        return Create();
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public static CameraMovementController Get()
    {
        // Unlike Instance, this never creates a controller; it returns null when none is
        // registered.
        return s_Singleton;
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public static CameraMovementController Create(Camera camera = null)
    {
        // An already registered controller is not returned here; callers that want it should use
        // Instance.
        if (s_Singleton != null || !Application.isPlaying)
        {
            return null;
        }

        GameObject gameObject = new GameObject("CameraMovementController");
        // AddComponent runs Awake at once, which registers the new controller as the singleton
        // before Initialize is called.
        CameraMovementController controller = gameObject.AddComponent<CameraMovementController>();
        // If Camera.main is null, Initialize logs an error and leaves m_Camera unset, so Start
        // tries again on the first frame.
        if (camera == null)
        {
            controller.Initialize(Camera.main);
        }
        else
        {
            controller.Initialize(camera);
        }

        return controller;
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public static void SetFOV(Camera camera, float fov)
    {
        if (camera == null)
        {
            return;
        }

        // Resetting first drops any earlier custom matrix, such as a perspective offset, so Unity
        // rebuilds the matrix from the new fieldOfView.
        camera.ResetProjectionMatrix();
        // The requested FOV is treated as a 16:9 value and widened or narrowed for the camera's
        // real aspect.
        camera.fieldOfView = AdjustFOVForCurrentAspect(camera, fov);

        Matrix4x4 projectionMatrix = camera.projectionMatrix;
        // The plane height is 2·near·tan(fov/2), so this entry becomes 1/tan(fov/2), the standard
        // perspective scale. Assigning projectionMatrix makes Unity keep this matrix instead of
        // rebuilding it from fieldOfView and aspect.
        projectionMatrix[1, 1] = 2.0f * camera.nearClipPlane / GetCameraPlaneHeight(camera);
        projectionMatrix[0, 0] = projectionMatrix[1, 1] / camera.aspect;
        camera.projectionMatrix = projectionMatrix;

        // Child cameras get the same FOV and matrix so they render with the same framing as the
        // parent.
        foreach (Camera child in camera.GetComponentsInChildren<Camera>())
        {
            child.fieldOfView = camera.fieldOfView;
            child.projectionMatrix = projectionMatrix;
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public static void SetPerspectiveOffset(Camera camera, Vector2 offset)
    {
        // Shifts the frustum window on the near plane by offset, in near-plane units, without
        // rotating the camera. The matrix is not reset first, so entries from an earlier SetFOV
        // are kept and only these four are rewritten.
        float height = GetCameraPlaneHeight(camera);
        float width = height * camera.aspect;

        // Example: width 2 and offset.x 0.5 give left -1.5 and right 0.5, so entry [0,2] is -1/2 =
        // -0.5 and the image centre moves off axis.
        float left = -width / 2.0f - offset.x;
        float right = left + width;

        float top = -height / 2.0f - offset.y;
        float bottom = top + height;

        Matrix4x4 projectionMatrix = camera.projectionMatrix;
        projectionMatrix[1, 1] = 2.0f * camera.nearClipPlane / height;
        projectionMatrix[0, 0] = projectionMatrix[1, 1] / camera.aspect;
        projectionMatrix[0, 2] = (right + left) / (right - left);
        projectionMatrix[1, 2] = (bottom + top) / (bottom - top);
        camera.projectionMatrix = projectionMatrix;

        foreach (Camera child in camera.GetComponentsInChildren<Camera>())
        {
            child.projectionMatrix = projectionMatrix;
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public static float GetCameraPlaneHeight(Camera camera)
    {
        // The constant converts degrees to radians.
        float degToRad = 0.01745329f;
        float ang  = ( camera.fieldOfView / 2.0f ) * degToRad;
        // Half-height of the near plane: for a 90° FOV and near 0.3, tan 45° = 1 gives 0.3, so the
        // method returns 0.6.
        float height = Mathf.Tan(ang) * camera.nearClipPlane;
        return height * 2.0f;
    }

    // -------------------------------------------------------------------------------------------------------------- //
    private static float AdjustFOVForCurrentAspect(Camera camera, float fov)
    {
        if (camera == null)
        {
            return fov;
        }

        // (fov/360)·π is half the FOV in radians, so this value is the cotangent of the half
        // angle.
        float vertFOV = 1.0f / Mathf.Tan((fov / 360.0f) * Mathf.PI);
        // Scaling the cotangent by aspect/REFERENCE_ASPECT keeps the horizontal extent equal to
        // what fov would give at 16:9.
        float horiFOV = vertFOV * camera.aspect / REFERENCE_ASPECT;
        // Example: fov 60 at 4:3 gives tan(half) 0.577·(16/9)/(4/3) ≈ 0.770, so the vertical FOV
        // becomes about 75.2°; at 16:9 the FOV comes back unchanged.
        fov = Mathf.Atan(1.0f / horiFOV) * 360 / Mathf.PI;
        return fov;
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public partial class CameraTransition
    {
        public CameraTransition(float duration)
        {
            // Interpolates between m_TransitionOrigin and m_TransitionDestination over m_Duration
            // in scaled time. The timer starts at EPSILON, so a zero duration gives EPSILON/0 =
            // infinity, which clamps to t = 1: the first evaluation returns the destination and
            // IsDone is already true.
            m_Timer = Core.Util.EPSILON;
            m_EaseCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

            m_Duration = duration;
        }

        public CameraTransition(float duration, AnimationCurve ease)
        {
            m_Timer = Core.Util.EPSILON;
            m_EaseCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

            m_Duration = duration;
            // A curve with fewer than two keys is ignored and the default ease-in-out is kept.
            if (ease.keys.Length > 1)
            {
                m_EaseCurve = ease;
            }
        }

        public void Update()
        {
            m_Timer += Time.deltaTime;
        }

        public Core.SimpleTransform CalculateOrientation()
        {
            // Progress is clamped before and after easing, so curves that overshoot [0,1] cannot
            // push the pose past either end.
            float t = Mathf.Clamp01(m_Timer / m_Duration);
            if (m_EaseCurve != null)
            {
                t = Mathf.Clamp01(m_EaseCurve.Evaluate(t));
            }

            return Core.SimpleTransform.Lerp(m_TransitionOrigin, m_TransitionDestination, t);
        }

        public bool IsDone()
        {
            return m_Timer >= m_Duration;
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public partial class CameraPunch
    {
        public CameraPunch(Vector3 punchTarget, float punchDistance, float punchDuration, float holdDuration, Core.SimpleTransform originOrientation)
        {
            // The punch moves the camera to a point punchDistance short of the target on the line
            // from the origin, facing the target. Example: origin (0,0,0), target (0,0,10) and
            // distance 2 give a held pose at (0,0,8) looking along +Z.
            Vector3 punchDirection = (punchTarget - originOrientation.GetPosition()).normalized;
            Vector3 punchInPosition = punchTarget - punchDirection * punchDistance;
            Core.SimpleTransform punchDestination = new Core.SimpleTransform(punchInPosition, Quaternion.LookRotation(punchDirection.normalized));

            // Both legs use punchDuration; between them the held pose lasts m_HoldDuration.
            m_HoldDuration = holdDuration;

            m_PunchIn = new CameraTransition(punchDuration);
            m_PunchIn.m_TransitionOrigin = originOrientation;
            m_PunchIn.m_TransitionDestination = punchDestination;

            m_PunchOut = new CameraTransition(punchDuration);
            m_PunchOut.m_TransitionOrigin = punchDestination;
            m_PunchOut.m_TransitionDestination = originOrientation;
        }

        public Core.SimpleTransform GetPunchOrigin()
        {
            return m_PunchOut.m_TransitionDestination;
        }

        public void SetPunchOrigin(Core.SimpleTransform origin)
        {
            m_PunchOut.m_TransitionDestination = origin;
        }

        public void SetPunchHoldingRotation(Quaternion origin)
        {
            // Sets the rotation of both the held pose and the start of the punch-out, so the
            // look-at rotation is kept through the hold and the return.
            m_PunchIn.m_TransitionDestination.SetRotation(origin);
            m_PunchOut.m_TransitionOrigin.SetRotation(origin);
        }

        public void Update()
        {
            if (!m_PunchIn.IsDone())
            {
                m_PunchIn.Update();
            }
            else if (m_Timer < m_HoldDuration)
            {
                // Runs in phases: punch-in first, then this hold timer, and only then the
                // punch-out.
                m_Timer += Time.deltaTime;
            }
            else
            {
                m_PunchOut.Update();
            }
        }

        public Core.SimpleTransform CalculateOrientation()
        {
            if (!m_PunchIn.IsDone())
            {
                return m_PunchIn.CalculateOrientation();
            }
            else if (m_Timer < m_HoldDuration)
            {
                // During the hold the fixed punch-in destination is returned directly.
                return m_PunchIn.m_TransitionDestination;
            }

            return m_PunchOut.CalculateOrientation();
        }

        public bool IsDone()
        {
            return m_PunchOut.IsDone();
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public partial class CameraLookAt
    {
        public CameraLookAt(Transform transform, Vector3 point, float duration, float blendDuration)
        {
            m_Timer = Core.Util.EPSILON;
            m_LookAtPoint = Vector3.zero;
            m_Duration = duration;
            m_BlendDuration = blendDuration;

            m_LookAtTransform = transform;
            m_LookAtPoint = point;
        }

        public CameraLookAt(Vector3 point, float duration, float blendDuration)
        {
            m_Timer = Core.Util.EPSILON;
            m_LookAtPoint = Vector3.zero;
            m_Duration = duration;
            m_BlendDuration = blendDuration;

            m_LookAtPoint = point;
        }

        public void Update()
        {
            m_Timer += Time.deltaTime;
        }

        public Quaternion CalculateRotation(Core.SimpleTransform camera)
        {
            Vector3 lookAtPoint = m_LookAtPoint;
            if (m_LookAtTransform != null)
            {
                // With a transform, the point is a local offset that is rotated and moved with
                // that transform; without one, it is a world position.
                lookAtPoint = m_LookAtTransform.position + (m_LookAtTransform.rotation * lookAtPoint);
            }

            Vector3 toTarget = (lookAtPoint - camera.GetPosition()).normalized;
            Quaternion desiredRotation = Quaternion.LookRotation(toTarget);

            // No lerp when finished.
            if (IsDone())
            {
                // The rotation passed in is the controller's base rotation, so returning it leaves
                // the LookAt joint aligned with the base.
                return camera.GetRotation();
            }
            // Fade in.
            else if (m_Timer <= m_BlendDuration)
            {
                // Example with duration 2 and blend 0.25: the camera turns in from 0 to 0.25,
                // holds on the target until 1.75, turns back until 2, and after 2 it is done. If
                // the blend is longer than half the duration, the fade-in branch is checked first
                // and wins.
                float t = Mathf.Clamp01(m_Timer / m_BlendDuration);
                return Quaternion.Slerp(camera.GetRotation(), desiredRotation, t);
            }
            // Fade out.
            else if (m_Timer > m_Duration - m_BlendDuration)
            {
                float t = Mathf.Clamp01((m_Timer - m_Duration + m_BlendDuration) / m_BlendDuration);
                return Quaternion.Slerp(desiredRotation, camera.GetRotation(), t);
            }
            // No lerp otherwise.
            else
            {
                return desiredRotation;
            }
        }

        public bool IsDone()
        {
            return m_Timer > m_Duration;
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public partial class CameraAnimation
    {
        public CameraAnimation(CutScene2 cutScene)
        {
            m_CutScene = cutScene;

            // m_BlendOut returns the camera from the cutscene's last locator pose to the animation
            // origin (its destination) after the cutscene ends.
            m_BlendOut = new CameraTransition(m_CutScene.blendOutDuration);
        }

        public Core.SimpleTransform GetAnimationOrigin()
        {
            return m_BlendOut.m_TransitionDestination;
        }

        public void SetAnimationOrigin(Core.SimpleTransform origin)
        {
            m_BlendOut.m_TransitionDestination = origin;
        }

        public void BlendInToAnimation(Core.SimpleTransform origin, float duration)
        {
            // The blend-in destination is not set here; CalculateOrientation refreshes it from the
            // moving locator on every call.
            m_BlendIn = new CameraTransition(duration);
            m_BlendIn.m_TransitionOrigin = origin;

            m_HasStarted = true;
        }

        public bool HasStarted()
        {
            return m_HasStarted;
        }

        public void Update()
        {
            // Blend-out only advances once the cutscene object reads as destroyed.
            if (m_CutScene == null)
            {
                m_BlendOut.Update();
            }

            if (!m_BlendIn.IsDone())
            {
                m_BlendIn.Update();
            }
        }

        public Core.SimpleTransform CalculateOrientation()
        {
            if (m_CutScene == null)
            {
                return m_BlendOut.CalculateOrientation();
            }
            else if (m_CutScene.isDone)
            {
                // When the cutscene finishes, its last locator pose becomes the blend-out start.
                // Destroy is deferred to the end of the frame, so the locator is still read for
                // the rest of this call; from the next frame m_CutScene compares equal to null and
                // the blend-out path is taken.
                m_BlendOut.m_TransitionOrigin = new Core.SimpleTransform(m_CutScene.cutsceneCameraLocator);
                if (m_CutScene.isMirrored)
                {
                    // In mirrored cutscenes the pose is reflected across the line through the
                    // cutscene's position along its forward, converted with Vector3To2.
                    m_BlendOut.m_TransitionOrigin = Core.SimpleTransform.Reflect2D(m_BlendOut.m_TransitionOrigin, new Ray2D(m_CutScene.transform.position.Vector3To2(), m_CutScene.transform.forward.Vector3To2()));
                }
                CleanUp();
            }

            if (!m_BlendIn.IsDone())
            {
                m_BlendIn.m_TransitionDestination = new Core.SimpleTransform(m_CutScene.cutsceneCameraLocator);
                if (m_CutScene.isMirrored)
                {
                    m_BlendIn.m_TransitionDestination = Core.SimpleTransform.Reflect2D(m_BlendIn.m_TransitionDestination, new Ray2D(m_CutScene.transform.position.Vector3To2(), m_CutScene.transform.forward.Vector3To2()));
                }
                return m_BlendIn.CalculateOrientation();
            }

            Core.SimpleTransform cameraTransform = new Core.SimpleTransform(m_CutScene.cutsceneCameraLocator);
            if (m_CutScene.isMirrored)
            {
                cameraTransform = Core.SimpleTransform.Reflect2D(cameraTransform, new Ray2D(m_CutScene.transform.position.Vector3To2(), m_CutScene.transform.forward.Vector3To2()));
            }

            return cameraTransform;
        }

        public bool IsDone()
        {
            // Finished only after the blend-in was started, the cutscene is gone and the blend-out
            // has run its full time.
            return HasStarted() && m_CutScene == null && m_BlendOut.IsDone();
        }

        public void CleanUp()
        {
            if (m_CutScene != null)
            {
                Destroy(m_CutScene.gameObject);
            }
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public partial class CameraShake
    {
        private static float BASE_TREMOR_DURATION = 0.1f;

        public CameraShake(float strength, float duration, float delay)
        {
            m_Timer = Core.Util.EPSILON;

            m_Duration = duration;
            m_Delay = delay;
            m_Strength = strength;
        }

        public void Update()
        {
            // Unlike the other effects, the shake advances by TimeScaleManager's RealDeltaTime
            // instead of Time.deltaTime.
            m_Timer += Core.TimeScaleManager.Get().RealDeltaTime();
        }

        public Core.SimpleTransform CalculateOrientation()
        {
            // During the delay the offset is zero, so the Shake joint stays at rest.
            if (m_Timer < m_Delay)
            {
                return new Core.SimpleTransform(Vector3.zero, Quaternion.identity);
            }

            // Strength rises linearly from 0 to full at mid-duration and falls back to 0 at the
            // end. Example: duration 1, delay 0 and timer 0.25 give 1 − |1 − 0.5| = 0.5.
            float alpha = 1.0f - Mathf.Abs(1.0f - 2.0f * Mathf.Clamp01((m_Timer - m_Delay) / m_Duration));
            // Each axis gets an independent random offset within ±alpha·strength, drawn fresh on
            // every call; the rotation is left untouched.
            Core.SimpleTransform result = new Core.SimpleTransform(new Vector3(UnityEngine.Random.Range(-alpha * m_Strength, alpha * m_Strength), UnityEngine.Random.Range(-alpha * m_Strength, alpha * m_Strength), UnityEngine.Random.Range(-alpha * m_Strength, alpha * m_Strength)), Quaternion.identity);
            return result;
        }

        public bool IsDone()
        {
            return m_Timer > (m_Delay + m_Duration);
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public partial class CameraFOVBlend
    {
        public CameraFOVBlend(float duration)
        {
            // Same timing and easing as CameraTransition, but interpolates FOV values. IsDone uses
            // a strict comparison, and with zero duration it is still done at once, because the
            // timer starts at EPSILON.
            m_Timer = Core.Util.EPSILON;
            m_EaseCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

            m_Duration = duration;
        }

        public CameraFOVBlend(float duration, AnimationCurve ease)
        {
            m_Timer = Core.Util.EPSILON;
            m_EaseCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

            m_Duration = duration;
            if (ease.keys.Length > 1)
            {
                m_EaseCurve = ease;
            }
        }

        public void Update()
        {
            m_Timer += Time.deltaTime;
        }

        public float CalculateFOV()
        {
            float t = Mathf.Clamp01(m_Timer / m_Duration);
            if (m_EaseCurve != null)
            {
                t = Mathf.Clamp01(m_EaseCurve.Evaluate(t));
            }

            return Mathf.Lerp(m_OriginFOV, m_TargetFOV, t);
        }

        public bool IsDone()
        {
            return m_Timer > m_Duration;
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public void StartTransition(Core.SimpleTransform destination, float duration = 0.0f, AnimationCurve ease = null)
    {
        // A running animation is dropped, with an error logged, because the transition and the
        // animation would both write the controller pose.
        if (m_Animation != null)
        {
            m_Animation = null;
            Debug.LogError("CameraMovementController.StartTransition: Camera transition started while a camera animation is playing.");
        }

        if (ease == null)
        {
            m_Transition = new CameraTransition(duration);
        }
        else
        {
            m_Transition = new CameraTransition(duration, ease);
        }

        m_Transition.m_TransitionDestination = destination;
        // During a punch, the transition starts from the pose the punch returns to rather than
        // from the punched-in pose.
        m_Transition.m_TransitionOrigin = m_Punch != null ? m_Punch.GetPunchOrigin() : new Core.SimpleTransform(transform);
        UpdateOrientation();
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public bool IsInTransition()
    {
        return m_Transition != null;
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public void StartPunch(Vector3 punchTarget, float punchDistance, float punchDuration, float holdDuration)
    {
        // A second punch is ignored while one is running.
        if (m_Punch != null)
        {
            return;
        }

        m_Punch = new CameraPunch(punchTarget, punchDistance, punchDuration, holdDuration, new Core.SimpleTransform(transform));

        if (m_Animation != null)
        {
            // The punch returns to the pose the animation would have blended back to, and the
            // cutscene object is destroyed.
            m_Punch.SetPunchOrigin(m_Animation.GetAnimationOrigin());
            m_Animation.CleanUp();
            m_Animation = null;
        }

        UpdateOrientation();
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public bool IsInPunch()
    {
        return m_Punch != null;
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public void StartLookAt(Transform transform, Vector3 point, float duration, float blendDuration = 0.25f)
    {
        // Replaces any look-at in progress; the parameter named transform is the target, not this
        // component's transform.
        m_LookAt = new CameraLookAt(transform, point, duration, blendDuration);

        UpdateOrientation();
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public void StartLookAt(Vector3 point, float duration, float blendDuration = 0.25f)
    {
        m_LookAt = new CameraLookAt(point, duration, blendDuration);

        UpdateOrientation();
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public void SetAnimationEndOrientation(Core.SimpleTransform destination)
    {
        if (m_Animation != null)
        {
            m_Animation.SetAnimationOrigin(destination);
        }
        else
        {
            // With no animation yet, the pose is kept for the next SetupAnimation, which uses it
            // once and then clears it.
            m_AnimationEndOrientation = destination;
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public void SetupAnimation(CutScene2 cutScene)
    {
        // A punch silently blocks new animations.
        if (m_Punch != null)
        {
            return;
        }

        if (m_Animation != null)
        {
            Debug.LogError("CameraMovementController.SetupAnimation: Cannot start new camera animation while another camera animation is playing.");
            return;
        }

        // The animation is not updated or applied until BlendInToAnimation marks it as started.
        m_Animation = new CameraAnimation(cutScene);

        if (m_AnimationEndOrientation == null)
        {
            m_Animation.SetAnimationOrigin(new Core.SimpleTransform(transform));
        }
        else
        {
            m_Animation.SetAnimationOrigin(m_AnimationEndOrientation);
            m_AnimationEndOrientation = null;
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public void BlendInToAnimation(Core.SimpleTransform origin, float duration)
    {
        if (m_Animation == null)
        {
            Debug.LogError("CameraMovementController.BlendInToAnimation: Camera animation is null.");
            return;
        }

        m_Animation.BlendInToAnimation(origin, duration);

        UpdateOrientation();
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public bool IsInAnimation()
    {
        return m_Animation != null;
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public void StartShake(float strength, float duration, float delay = 0.0f)
    {
        m_Shake = new CameraShake(strength, duration, delay);

        UpdateOrientation();
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public void BlendFOV(float fov, float duration = 0.0f, bool temporary = false, AnimationCurve ease = null)
    {
        // A zero or negative FOV means DEFAULT_FOV.
        if (fov <= Core.Util.EPSILON)
        {
            fov = DEFAULT_FOV;
        }

        // Temporary blends leave the base FOV unchanged, so GetBaseFOV still returns the last
        // non-temporary value.
        if (!temporary)
        {
            SetBaseFOV(fov);
        }

        // m_CurrentFOV holds the last requested target, not the FOV shown mid-blend, so asking
        // again for the same target does not restart the blend.
        if (Core.Util.Approximately(fov, m_CurrentFOV))
        {
            return;
        }

        float originFOV = m_FOVBlend != null ? m_FOVBlend.CalculateFOV() : m_CurrentFOV;
        if (ease == null)
        {
            m_FOVBlend = new CameraFOVBlend(duration);
        }
        else
        {
            m_FOVBlend = new CameraFOVBlend(duration, ease);
        }

        // Starts from the FOV currently shown before aspect correction, which may be mid-blend, so a
        // new blend does not jump.
        m_FOVBlend.m_OriginFOV = originFOV;
        m_FOVBlend.m_TargetFOV = fov;
        m_CurrentFOV = fov;

        UpdateOrientation();
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public void SetBaseFOV(float fov)
    {
        m_BaseFOV = fov;
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public float GetBaseFOV()
    {
        return m_BaseFOV;
    }

    // -------------------------------------------------------------------------------------------------------------- //
    private void Awake()
    {
        // A second controller destroys its own GameObject, leaving the registered one in place.
        if (s_Singleton != null)
        {
            Debug.LogError("CameraMovementController.Awake: Cannot have more than one camera movement controller.");
            Destroy(gameObject);
            return;
        }

        s_Singleton = this;
    }

    // -------------------------------------------------------------------------------------------------------------- //
    private void Start()
    {
        // Covers a controller placed in the scene rather than built by Create.
        if (m_Camera == null)
        {
            Initialize(Camera.main);
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    private void OnDestroy() 
    {
        // Clears the singleton only when the registered controller itself is destroyed.
        if (s_Singleton == this)
        {
            s_Singleton = null;
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    private void Initialize(Camera camera)
    {
        // The camera can be set only once; later calls are ignored with a warning.
        if (m_Camera != null)
        {
            Debug.LogWarning("CameraMovementController.Initialize: Camera movement controller has already been initialized.");
            return;
        }

        if (camera == null)
        {
            Debug.LogError("CameraMovementController.Initialize: Camera is null.");
            return;
        }

        m_Camera = camera;

        // The base FOV and current target both start at DEFAULT_FOV, matching what was just
        // applied to the camera.
        SetFOV(m_Camera, DEFAULT_FOV);
        SetBaseFOV(DEFAULT_FOV);
        m_CurrentFOV = DEFAULT_FOV;

        // The controller takes the camera's world pose first, so reparenting the camera at zero
        // local offset does not move it.
        transform.position = m_Camera.transform.position;
        transform.rotation = m_Camera.transform.rotation;

        // Builds the chain controller → LookAtJoint → ShakeJoint → camera; each level carries one
        // kind of effect, and the joints start at identity.
        m_LookAtJoint = new GameObject("LookAtJoint").transform;
        m_LookAtJoint.parent = transform;
        m_LookAtJoint.localPosition = Vector3.zero;
        m_LookAtJoint.localRotation = Quaternion.identity;

        m_ShakeJoint = new GameObject("ShakeJoint").transform;
        m_ShakeJoint.parent = m_LookAtJoint;
        m_ShakeJoint.localPosition = Vector3.zero;
        m_ShakeJoint.localRotation = Quaternion.identity;

        m_Camera.transform.parent = m_ShakeJoint;
        // Fired only after the camera is parented, so handlers see the finished hierarchy.
        if (onInitialized != null)
        {
            onInitialized.Invoke(this);
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    private void Update()
    {
        // All timers advance before any pose is computed, so every effect is evaluated at the same
        // frame time.
        if (m_Transition != null)
        {
            m_Transition.Update();
        }

        if (m_Punch != null)
        {
            m_Punch.Update();
        }

        if (m_LookAt != null)
        {
            m_LookAt.Update();
        }

        if (m_Animation != null && m_Animation.HasStarted())
        {
            m_Animation.Update();
        }

        if (m_Shake != null)
        {
            m_Shake.Update();
        }

        if (m_FOVBlend != null)
        {
            m_FOVBlend.Update();
        }

        UpdateOrientation();
    }

    // -------------------------------------------------------------------------------------------------------------- //
    private void UpdateOrientation()
    {
        // If the camera has been reparented away from the Shake joint, the controller stops
        // driving it.
        if (m_Camera == null || m_Camera.transform.parent != m_ShakeJoint)
        {
            return;
        }

        // Harcode local position/rotation because the ShakeJoint may be the only transform we take into account in our calculations.
        m_Camera.transform.localPosition = Vector3.zero;
        m_Camera.transform.localRotation = Quaternion.identity;

        // A transition sets the base pose and also becomes the return pose for any animation or
        // punch, so they end where the transition led.
        if (m_Transition != null)
        {
            Core.SimpleTransform transform = m_Transition.CalculateOrientation();
            this.transform.position = transform.GetPosition();
            this.transform.rotation = transform.GetRotation();

            if (m_Animation != null)
            {
                m_Animation.SetAnimationOrigin(transform);
            }

            if (m_Punch != null)
            {
                m_Punch.SetPunchOrigin(transform);
            }

            // The final pose is applied before the transition is cleared, so it lands exactly on
            // the destination.
            if (m_Transition.IsDone())
            {
                m_Transition = null;
            }
        }

        // A punch overrides the base pose set by a transition in the same frame.
        if (m_Punch != null)
        {
            Core.SimpleTransform transform = m_Punch.CalculateOrientation();
            this.transform.position = transform.GetPosition();
            this.transform.rotation = transform.GetRotation();

            if (m_Punch.IsDone())
            {
                m_Punch = null;
            }
        }

        if (m_LookAt != null)
        {
            // The look-at rotation is computed from the base pose and written as the joint's world
            // rotation, so it replaces the base rotation below the controller.
            m_LookAtJoint.rotation = m_LookAt.CalculateRotation(new Core.SimpleTransform(transform));

            if (m_Animation != null)
            {
                m_Animation.SetAnimationOrigin(new Core.SimpleTransform(transform));
            }

            if (m_Punch != null)
            {
                // Keeps the punch's held pose and punch-out start in step with the controller's
                // current rotation.
                m_Punch.SetPunchHoldingRotation(transform.rotation);
            }

            if (m_LookAt.IsDone())
            {
                m_LookAt = null;
            }
        }

        // An active animation overrides every earlier effect on the controller pose.
        if (m_Animation != null && m_Animation.HasStarted())
        {
            Core.SimpleTransform transform = m_Animation.CalculateOrientation();
            this.transform.position = transform.GetPosition();
            this.transform.rotation = transform.GetRotation();

            if (m_Animation.IsDone())
            {
                m_Animation = null;
            }
        }

        // The shake only moves the Shake joint locally, so it adds to every effect above it.
        if (m_Shake != null)
        {
            Core.SimpleTransform transform = m_Shake.CalculateOrientation();
            m_ShakeJoint.localPosition = transform.GetPosition();
            m_ShakeJoint.localRotation = transform.GetRotation();

            if (m_Shake.IsDone())
            {
                m_Shake = null;

                // The joint is reset so no leftover random offset stays after the shake ends.
                m_ShakeJoint.localPosition = Vector3.zero;
                m_ShakeJoint.localRotation = Quaternion.identity;
            }
        }

        if (m_FOVBlend != null)
        {
            // The matrix is rewritten on every frame of the blend, including the final one.
            SetFOV(m_Camera, m_FOVBlend.CalculateFOV());

            if (m_FOVBlend.IsDone())
            {
                m_FOVBlend = null;
            }

            // Listeners are told on each frame of a blend, including the frame it ends.
            if (onFOVChange != null)
            {
                onFOVChange.Invoke(this);
            }
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public delegate void Initialized(CameraMovementController controller);
    /// <summary>
    /// Static, so handlers can subscribe before any controller exists.
    /// </summary>
    public static event Initialized onInitialized;

    // -------------------------------------------------------------------------------------------------------------- //
    public delegate void FOVChanged(CameraMovementController controller);
    /// <summary>
    /// Raised from UpdateOrientation while an FOV blend is active.
    /// </summary>
    public static event FOVChanged onFOVChange;

    // -------------------------------------------------------------------------------------------------------------- //
    private static float REFERENCE_ASPECT = 16 / 9.0f;
    /// <summary>
    /// Used when Initialize sets up the camera and when BlendFOV gets a zero or negative FOV;
    /// REFERENCE_ASPECT is the aspect that requested FOVs are defined for.
    /// </summary>
    public static float DEFAULT_FOV = 18.87396f;
}
