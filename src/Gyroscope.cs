/*
 * Spins this object about its starting up axis in response to horizontal mouse drags that begin
 * inside m_DraggableArea, then coasts it after release. Update branches on the mouse button state
 * and three flags, m_Dragging, m_CoastingAway and m_CoastingHome. Drag frames add to m_Angle
 * through UpdateDrag, and release turns the last frame's angular velocity into a source angle, a
 * destination angle and a coast duration. The coast methods then interpolate m_Angle along a curve
 * with m_Timer, and each frame the wrapped angle is applied on top of the rotation saved in Start.
 */
using UnityEngine;
using Core;

public partial class Gyroscope : MonoBehaviour
{   
    private static float BENCHMARK_ANGULAR_VELOCITY = 360.0f;
    /// <summary>
    /// The first key has a steep 1.75 out-tangent and the last key a flat in-tangent, so coasting
    /// starts fast and eases to a stop.
    /// </summary>
    private static AnimationCurve COAST_AWAY_CURVE = new AnimationCurve(new Keyframe(0.0f, 0.0f, 0.0f, 1.75f), new Keyframe(1.0f, 1.0f, 0.0f, 0.0f));
    /// <summary>
    /// Both keys have zero tangents, so the return eases in and out.
    /// </summary>
    private static AnimationCurve COAST_HOME_CURVE = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));
    private static float MAX_COAST_DURATION = 1.5f;

    void Start()
    {
        m_OriginRotation = transform.rotation;
    }

    void Update()
    {
        if (m_DraggableArea == null)
            return;

        Rect screenRect = Util.ScreenRectForRectTransform(m_DraggableArea);
        // Release is tested first, so the final drag movement on that frame is still measured
        // against the previous frame's x position.
        if (Input.GetMouseButtonUp(0) && m_Dragging)
        {
            m_Timer = 0;
            m_Dragging = false;

            float angularVelocity = UpdateDrag();
            // Release velocity is capped at 360 * 1.5 = 540 degrees per second and keeps its sign.
            angularVelocity = (Mathf.Sign(angularVelocity) * (Mathf.Min(Mathf.Abs(angularVelocity), (BENCHMARK_ANGULAR_VELOCITY * MAX_COAST_DURATION))));
            m_CoastingAway = true;
            m_CoastingHome = false;

            // Example: 180 degrees per second gives a 0.5 second coast ending 90 degrees further
            // on; at the 540 cap the coast lasts 1.5 seconds and covers 810 degrees.
            m_CoastDuration = Mathf.Abs(angularVelocity / BENCHMARK_ANGULAR_VELOCITY);
            m_SourceAngle = m_Angle;
            m_DestinationAngle = m_Angle + (angularVelocity * m_CoastDuration);
        }
        else if (Input.GetMouseButtonDown(0) && screenRect.Contains(Input.mousePosition))
        {
            m_Dragging = true;
            m_CoastingAway = false;
            m_CoastingHome = false;
            
            // Storing the press position makes the first drag frame measure from where the press
            // began.
            m_PreviousTouchXPosition = Input.mousePosition.x;
        }
        else if (Input.GetMouseButton(0) && m_Dragging)
        {
            UpdateDrag();
            m_PreviousTouchXPosition = Input.mousePosition.x;
        }
        else if (m_CoastingAway)
        {
            UpdateCoastAway();
        }
        else if (m_CoastingHome)
        {
            UpdateCoastHome();
        }

        WrapAngle();
        // AngleAxis applied after the origin rotation turns the object about its own starting up
        // axis.
        transform.rotation = m_OriginRotation * Quaternion.AngleAxis(m_Angle % 360f, Vector3.up);
    }

    private void WrapAngle()
    {
        m_Angle = Util.Mod(m_Angle, Mathf.Sign(m_Angle) * 360);
    }

    private float UpdateDrag()
    {
        // Figure out the angle the user wants to rotate toward
        // This is based off:
        // https://stackoverflow.com/questions/3486172/angle-between-3-points/12802363#12802363
        Rect screenRect = Util.ScreenRectForRectTransform(m_DraggableArea);
        // Only horizontal offsets from the area's centre are used; each is treated as the x of a
        // point on a circle whose radius is half the area's width.
        float directionToWheelCenter = Input.mousePosition.x - screenRect.center.x;
        float previousDirectionToWheelCenter = m_PreviousTouchXPosition - screenRect.center.x;
        
        float radius = screenRect.width / 2.0f;
        float angleDegrees = 0;

        // Subtract by the drag distance projected onto the wheel (i.e. if the
        // user was pulling back to give more momentum, we don't want to include
        // that backward motion)
        if (Mathf.Abs(previousDirectionToWheelCenter) > radius || Mathf.Abs(directionToWheelCenter) > radius)
        {
            // Movement beyond the circle's edge adds 180 degrees per radius travelled; for example
            // radius 100, previous offset 150 and current offset 120 give 30 pixels and 54
            // degrees.
            float outerMostDistanceToCenter = Mathf.Max(Mathf.Abs(previousDirectionToWheelCenter), radius);
            float shortestDistanceToCenter = Mathf.Max(Mathf.Abs(directionToWheelCenter), radius);
            float dragDistance = Mathf.Abs(shortestDistanceToCenter - outerMostDistanceToCenter);
            
            angleDegrees += ((dragDistance / radius) * 180.0f);
        }
        
        Vector2 previousPositionWS = new Vector2(previousDirectionToWheelCenter, 0);
        // Outside the circle the height clamps to 0, so such points sit on the circle's edge.
        previousPositionWS.y = Mathf.Sqrt(Mathf.Max(Mathf.Pow(radius, 2) - Mathf.Pow(previousPositionWS.x, 2), 0));
        previousPositionWS.Normalize();
        
        Vector2 currentPositionWS = new Vector2(directionToWheelCenter, 0);
        currentPositionWS.y = Mathf.Sqrt(Mathf.Max(Mathf.Pow(radius, 2) - Mathf.Pow(currentPositionWS.x, 2), 0));
        currentPositionWS.Normalize();

        // The above ignores the angle between the swipe gesture and the perpendicular
        // of the origin angle from the wheel. The following does not:
        float dotProducts = Vector2.Dot(previousPositionWS, currentPositionWS);
        // Acos is skipped when the dot product reaches magnitude 1, for example when both points
        // lie beyond the edge, giving dot 1 and adding nothing here.
        if (Mathf.Abs(dotProducts) < 1)
            angleDegrees += Mathf.Acos(dotProducts) * Mathf.Rad2Deg;

        // Need to know whether the positive angle moves clockwise or counter-clockwise
        float sign = Mathf.Sign(previousDirectionToWheelCenter - directionToWheelCenter);
        // Moving right lowers the angle: from offset 0 to offset 100 with radius 100 the vectors
        // are (0,1) and (1,0), giving 90 degrees with sign -1.
        angleDegrees *= sign;
        
        // Update the current wheel angle
        m_Angle += angleDegrees;
        
        // Angular velocity must be what it was during the update, not
        // normalized across time
        float angularVelocity = angleDegrees / Time.deltaTime;
        // Degrees per second for this frame alone; Update only uses the value on release.
        return angularVelocity;
    }

    private void UpdateCoastAway()
    {
        m_Timer += Time.deltaTime;

        // A near-zero duration jumps straight to the destination instead of dividing by it.
        if (m_CoastDuration > Util.EPSILON)
        {
            m_Angle = Mathf.LerpUnclamped(m_SourceAngle, m_DestinationAngle, COAST_AWAY_CURVE.Evaluate(Mathf.Clamp01(m_Timer / m_CoastDuration)));
        }
        else
        {
            m_Angle = m_DestinationAngle;
        }

        if (m_Timer > m_CoastDuration)
        {
            m_Timer = 0;
            m_CoastingAway = false;
        }
    }

    private void UpdateCoastHome()
    {
        m_Timer += Time.deltaTime;
        // Eases from m_SourceAngle to m_DestinationAngle over m_CoastDuration, then clears both
        // coast flags.
        m_Angle = Mathf.LerpUnclamped(m_SourceAngle, m_DestinationAngle, COAST_HOME_CURVE.Evaluate(Mathf.Clamp01(m_Timer / m_CoastDuration)));

        if (m_Timer > m_CoastDuration)
        {
            m_Timer = 0;
            m_CoastingAway = false;
            m_CoastingHome = false;
        }
    }
}
