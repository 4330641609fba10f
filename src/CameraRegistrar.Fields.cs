using UnityEngine;

// A camera and the name it is registered under with the CameraManager.
public partial class CameraRegistrar
{
    public string m_RegisteredName;
    public Camera m_Camera;
}
