using UnityEngine;

// Turns an object to the camera, fully or about one axis, or to match the camera's facing; with an
// origin it also circles that origin at a set distance.
public partial class Billboard
{
    public enum Mode
    {
        None,
        LockXAxis,
        LockYAxis,
        LockZAxis,
        MatchCamera,
        MatchCameraInv
    }

    public Camera m_Camera;
    public Mode m_Mode;
    public Transform m_Origin;
    public Vector3 m_OffsetFromOrigin;
    public float m_DistanceFromOrigin;
}
