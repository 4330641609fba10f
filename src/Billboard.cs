/*
 * Turns this object every frame so its forward axis points at a camera (the main camera unless one
 * is set), optionally with one axis locked or with the camera's own facing copied. When an origin
 * transform is set, the object is also placed at a fixed distance from that origin, plus an
 * offset, on the side toward the camera.
 */
using UnityEngine;

public partial class Billboard : MonoBehaviour
{
    // -------------------------------------------------------------------------------------------------------------- //
    private void OnEnable()
    {
        if (m_Camera == null)
        {
            m_Camera = Camera.main;
        }
        // Runs one step right away so the object is already oriented on the frame it becomes
        // enabled.
        Update();
    }

    // -------------------------------------------------------------------------------------------------------------- //
    private void Update()
    {
        if (m_Camera == null)
        {
            return;
        }

        Vector3 toCamera = m_Camera.transform.position - transform.position;
        if (m_Origin != null)
        {
            toCamera = m_Camera.transform.position - m_Origin.transform.position;
        }

        if (toCamera.magnitude < Core.Util.EPSILON)
        {
            return;
        }

        if (m_Origin != null)
        {
            transform.position = m_Origin.position + m_OffsetFromOrigin + toCamera.normalized * m_DistanceFromOrigin;
        }

        // Zeroing one component limits the turn to the other plane; for example, LockYAxis keeps
        // the object upright and turns it only about Y.
        if (m_Mode == Mode.LockXAxis)
        {
            toCamera.x = 0.0f;
        }
        else if (m_Mode == Mode.LockYAxis)
        {
            toCamera.y = 0.0f;
        }
        else if (m_Mode == Mode.LockZAxis)
        {
            toCamera.z = 0.0f;
        }
        else if (m_Mode == Mode.MatchCamera)
        {
            toCamera = m_Camera.transform.forward;
        }
        else if (m_Mode == Mode.MatchCameraInv)
        {
            toCamera = -m_Camera.transform.forward;
        }

        if (toCamera.magnitude < Core.Util.EPSILON)
        {
            return;
        }

        transform.rotation = Quaternion.LookRotation(toCamera.normalized);
    }
}
