using UnityEngine;

// A developer's test mover: it walks forward at one of the test speeds (picked by index) and,
// past the tether distance, either loops back to its origin or turns around.
public partial class MovementTester
{
    public enum Movement
    {
        Loop,
        TurnAround
    }

    private static readonly float[] SPEEDS;

    public Movement movementType;
    public int testSpeed;
    public float tetherDistance;

    private float speed;
    private Vector3 originPosition;
}
