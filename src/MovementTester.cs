/*
 * Moves an object forward at one of three preset speeds and keeps it within tetherDistance of its
 * origin. Loop wraps it back to the origin, and TurnAround bounces it between two ends. A gizmo
 * shows the tether segment.
 */
using UnityEngine;
using Core;

public partial class MovementTester : MonoBehaviour {

    static MovementTester()
    {
        SPEEDS = new float[] { 18.0f, 7.0f, 4.5f };
    }

    private void Start()
    {
        originPosition = transform.position;
        // testSpeed selects an index into SPEEDS. Out-of-range values log an error and leave speed
        // unchanged.
        int speedInt = (int)testSpeed;
        if (speedInt >= SPEEDS.Length || speedInt < 0)
        {
            Debug.LogError("If you see this alex have done something dumb tell him and he will fix it");
        } else
        {
            speed = SPEEDS[speedInt];
        }

    }

    private void Update()
    {

        transform.position += transform.forward.normalized * speed * Time.deltaTime;
        // Distance is measured in a straight line from the origin, which matches the path only
        // while movement stays along forward.
        float distance = Vector3.Distance(transform.position, originPosition);

        if (movementType == Movement.Loop)
        {
            if (distance > tetherDistance)
            {
                // The overshoot carries over after the wrap. For example, with a tether of 10 and
                // a distance of 10.3, the object restarts 0.3 past the origin.
                transform.position = originPosition + (transform.forward * (distance - tetherDistance));
            }
        } else if (movementType == Movement.TurnAround)
        {
            if (distance > tetherDistance)
            {
                // The origin jumps to the far end and the direction flips, so the origin
                // alternates between the two ends of the segment.
                originPosition = originPosition + transform.forward.normalized * tetherDistance;
                transform.forward = -transform.forward;
                transform.position = originPosition + ((transform.forward.normalized) * (distance - tetherDistance));
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawLine(originPosition, originPosition + (transform.forward.normalized * tetherDistance));
    }
}
