using UnityEngine;

// Keeps an object on the ground under it: the layers counted as ground, how far above it the ray
// starts, and whether it takes the ground's slope or a fixed rotation.
public partial class SnapToGround
{
    public LayerMask mask;
    public float raycastOffset;
    public bool matchGroundRotation;
    public bool snapRotation;
    public Vector3 snapRotationValue;

    private Transform t;
}
