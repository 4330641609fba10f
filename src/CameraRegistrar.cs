/*
 * Registers m_Camera with CameraManager under m_RegisteredName on Start, and removes that name on
 * destroy.
 */
using UnityEngine;

public partial class CameraRegistrar : MonoBehaviour
{
    private void Start()
    {
        CameraManager.Instance.RegisterCamera( m_RegisteredName, m_Camera );
    }

    private void OnDestroy()
    {
        CameraManager.Instance.DeregisterCamera( m_RegisteredName );
    }
}
