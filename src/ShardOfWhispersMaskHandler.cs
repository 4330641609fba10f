/*
 * Moves a set of mask objects between their resting spots and a face bone, with one mask per
 * SoWMaskType value, indexed by the enum's integer value. Start caches each root's animator, its
 * local start position and an arc normal. Update watches m_SetMaskType, which is written from
 * outside. When that differs from m_CurrentMaskType and no switch is running, Update fires the
 * maskOut and maskIn triggers. Over m_AnimationDuration it then carries the new mask along an arc
 * to the face bone while the old one travels back. Between switches the current mask is pinned to
 * the face bone each frame, and IsSwitchingMasks lets callers wait for a switch to settle.
 */
using UnityEngine;
using Core;

public partial class ShardOfWhispersMaskHandler : MonoBehaviour
{
    static ShardOfWhispersMaskHandler()
    {
        // Trigger names are hashed once, so SetTrigger can be called with integers.
        ANIMATOR_TRIGGER_MASKIN = Animator.StringToHash("maskIn");
        ANIMATOR_TRIGGER_MASKOUT = Animator.StringToHash("maskOut");
    }

    void Start()
    {
        //Setup
        m_MaskAnimators = new Animator[m_MaskRoots.Length];
        // A null root or missing animator is logged and leaves a null slot, which
        // StartMaskSwitchAnimation skips. Passing true lets GetComponentInChildren find animators
        // on inactive children.
        for (int i = 0; i < m_MaskAnimators.Length; i++)
        {
            if(m_MaskRoots[i] == null)
            {
                Debug.LogError("ShardOfWhispersMaskHandler.Awake: " + (SoWMaskType)i + " mask root is null.");
                continue;
            }
            m_MaskAnimators[i] = m_MaskRoots[i].GetComponentInChildren<Animator>(true);
            if (m_MaskAnimators[i] == null)
            {
                Debug.LogError("ShardOfWhispersMaskHandler.Awake: " + (SoWMaskType)i + " mask has no animator.");
                continue;
            }
        }

        // Start positions are kept as local positions and turned into world space through this
        // object's transform each animation frame. Slots for null roots stay at zero.
        m_OriginPositions = new Vector3[m_MaskRoots.Length];
        m_ArcNormals = new Vector3[m_MaskRoots.Length];
        for (int i = 0; i < m_MaskRoots.Length; i++)
        {
            if (m_MaskRoots[i] == null)
                continue;

            m_OriginPositions[i] = m_MaskRoots[i].localPosition;
            m_ArcNormals[i] = CalculateArcNormal(i);
        }
    }
    void Update()
    {
        //Check for mask changed.
        if (!m_SwitchingMasks && m_SetMaskType != m_CurrentMaskType)
        {
            // A request is only picked up when no switch is running. A change made mid-switch
            // waits for the current switch to end and then starts a new one.
            StartMaskSwitchAnimation();
        }
        else if (!m_SwitchingMasks)
        {
            //Move to face bone.
            if (m_CurrentMaskType != SoWMaskType.None)
            {
                // When no switch is running, the current mask follows the face bone exactly. None
                // leaves every mask where it is.
                SetCurrentMaskOrientation();
            }
            return;
        }

        //Update timer.
        m_Timer += Time.deltaTime;
        // For example, a duration of 0.5 and a timer of 0.25 give 0.5, which is fed through each
        // curve.
        float delta = Mathf.Clamp01(m_Timer / m_AnimationDuration);

        //Animate the current mask into place.
        if (m_CurrentMaskType != SoWMaskType.None)
        {
            float curveDelta = m_AnimateInCurve.Evaluate(delta);
            // The incoming mask runs from its origin to the face. The outgoing mask runs the same
            // kind of arc in reverse.
            AnimateMaskOrientation(m_CurrentMaskType, curveDelta, false);
        }

        //Animate the previous mask off.
        if (m_PreviousType != SoWMaskType.None)
        {
            float curveDelta = m_AnimateOutCurve.Evaluate(delta);
            AnimateMaskOrientation(m_PreviousType, curveDelta, true);
        }

        //End animation.
        if (m_Timer > m_AnimationDuration)
        {
            // The test is strictly greater, so the frame that ends the switch has already
            // evaluated both curves at 1 and placed the masks at their endpoints.
            m_SwitchingMasks = false;
        }
    }

    private void OnDrawGizmos()
    {
        // Only in edit mode, draws each mask's route as 99 line segments shaped by the out curve.
        if (!Application.isPlaying)
        {
            Gizmos.color = Color.red;
            for (int j = 0; j < m_MaskRoots.Length; j++)
            {
                if (m_MaskRoots[j] == null)
                    continue;

                Vector3 origin = transform.TransformPoint(m_MaskRoots[j].localPosition);
                Vector3 arcNormal = transform.TransformVector(CalculateArcNormal(j));

                //Draw movement path
                Vector3 prevPosition = m_MaskRoots[j].position;
                for (int i = 0; i < 100; i++)
                {
                    // Dividing by 99 makes the 100 samples span exactly 0 to 1.
                    Vector3 delta = Util.LerpArc3(origin, m_FaceBone.position, arcNormal, m_ArcHeight, m_ArcApex, m_AnimateOutCurve.Evaluate(i / 99.0f));
                    Gizmos.DrawLine(prevPosition, delta);
                    prevPosition = delta;
                }
            }
        }
    }

    public bool IsSwitchingMasks()
    {
        // This is also true when a new type has been requested but not yet started, so a waiter
        // cannot pass in the frame before Update picks up the change.
        return m_SwitchingMasks || m_SetMaskType != m_CurrentMaskType;
    }

    /// <summary>
    /// The local x is kept, y is lowered by m_ArcFocusHeight and z is dropped before normalising.
    /// For example, origin (1, 2, 0.5) with a focus height of 1 gives (1, 1, 0), which normalises
    /// to about (0.707, 0.707, 0).
    /// </summary>
    private Vector3 CalculateArcNormal(int index)
    {
        Vector3 origin = m_MaskRoots[index].localPosition;
        Vector3 arcPeakTarget = new Vector3(origin.x, m_MaskRoots[index].localPosition.y - m_ArcFocusHeight, 0.0f);
        return arcPeakTarget.normalized;
    }

    private void StartMaskSwitchAnimation()
    {
        m_PreviousType = m_CurrentMaskType;
        m_CurrentMaskType = m_SetMaskType;

        //Start Mask Out
        int previousIndex = (int)m_PreviousType;
        // The >= 0 checks skip negative enum values, and the null checks skip slots that Start
        // left empty.
        if (previousIndex >= 0 && m_MaskAnimators[previousIndex] != null)
        {
            m_MaskAnimators[previousIndex].SetTrigger(ANIMATOR_TRIGGER_MASKOUT);
        }

        //Start Mask In
        int currentIndex = (int)m_CurrentMaskType;
        if (currentIndex >= 0 && m_MaskAnimators[currentIndex] != null)
        {
            m_MaskAnimators[currentIndex].SetTrigger(ANIMATOR_TRIGGER_MASKIN);
        }

        m_SwitchingMasks = true;
        // Update carries on in the same frame after this call, so the first animation step happens
        // immediately.
        m_Timer = 0.0f;
    }

    private void SetCurrentMaskOrientation()
    {
        //Move Current Mask Root
        int currentIndex = (int)m_CurrentMaskType;
        m_MaskRoots[currentIndex].position = m_FaceBone.position;
        m_MaskRoots[currentIndex].rotation = m_FaceBone.rotation;
    }

    private void AnimateMaskOrientation(SoWMaskType maskType, float delta, bool reverse)
    {
        int index = (int)maskType;
        Vector3 sourcePos = transform.TransformPoint(m_OriginPositions[index]);
        Vector3 arcNormal = transform.TransformVector(m_ArcNormals[index]);

        // Reversing swaps the endpoints and mirrors the apex fraction, so 0.3 becomes 0.7.
        m_MaskRoots[index].position = Util.LerpArc3(!reverse ? sourcePos : m_FaceBone.position, !reverse ? m_FaceBone.position : sourcePos, arcNormal, m_ArcHeight,
            !reverse ? m_ArcApex : 1.0f - m_ArcApex, delta);

        // Rotation blends between this object's rotation, used at rest, and the face bone's
        // rotation.
        m_MaskRoots[index].rotation = Quaternion.Slerp(!reverse ? transform.rotation : m_FaceBone.rotation, !reverse ? m_FaceBone.rotation : transform.rotation, delta);
    }
}
