using System;
using UnityEngine;

/// <summary>
/// Turns a transform from where it faces toward a rotation, and back to where it faced at first,
/// each along a curve. A curve's value is the share of the turn done (0 to 1) and its last key's
/// time is how long the turn lasts. The owner calls UpdateAnimation each frame.
/// </summary>
public class CurvedRotationAnimation
{
    // By default a turn is linear and takes a quarter second, as long as an attacker's look-at turn
    // when it walks (ActionController.walk).
    [Serializable]
    public class RotationCurves
    {
        public AnimationCurve rotateTo = AnimationCurve.Linear(0f, 0f, 0.25f, 1f);
        public AnimationCurve rotateFrom = AnimationCurve.Linear(0f, 0f, 0.25f, 1f);
    }

    private readonly Transform m_Transform;
    private readonly RotationCurves m_Curves;
    private readonly Quaternion m_OriginRotation;

    private AnimationCurve m_Curve;
    private Quaternion m_From;
    private Quaternion m_To;
    private float m_Time;
    private bool m_Animating;

    public CurvedRotationAnimation(Transform transform, RotationCurves curves)
    {
        m_Transform = transform;
        m_Curves = curves ?? new RotationCurves();
        m_OriginRotation = transform.rotation;
    }

    public Quaternion GetOriginRotation()
    {
        return m_OriginRotation;
    }

    public bool IsAnimating()
    {
        return m_Animating;
    }

    public void StartAnimationTo(Quaternion rotation)
    {
        Begin(m_Curves.rotateTo, rotation);
    }

    public void StartAnimationFrom()
    {
        Begin(m_Curves.rotateFrom, m_OriginRotation);
    }

    public void UpdateAnimation()
    {
        if (!m_Animating || m_Transform == null)
        {
            m_Animating = false;
            return;
        }

        m_Time += Time.deltaTime;
        float duration = Duration(m_Curve);
        if (m_Time >= duration)
        {
            m_Transform.rotation = m_To;
            m_Animating = false;
            return;
        }

        float share = m_Curve != null && m_Curve.length > 0 ? m_Curve.Evaluate(m_Time) : m_Time / duration;
        m_Transform.rotation = Quaternion.SlerpUnclamped(m_From, m_To, share);
    }

    private void Begin(AnimationCurve curve, Quaternion rotation)
    {
        m_Curve = curve;
        m_From = m_Transform.rotation;
        m_To = rotation;
        m_Time = 0f;
        m_Animating = true;
        if (Duration(curve) <= 0f)
        {
            m_Transform.rotation = m_To;
            m_Animating = false;
        }
    }

    private static float Duration(AnimationCurve curve)
    {
        return curve != null && curve.length > 0 ? curve[curve.length - 1].time : 0f;
    }
}
