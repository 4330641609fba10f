using System.Collections.Generic;
using UnityEngine;

// The scene's cameras by registered name (those set on the manager and those that register
// themselves), and the render textures made for them.
public partial class CameraManager
{
    private static CameraManager s_Instance;

    public List<CameraRegistrar> m_PreattatchedCameras = new List<CameraRegistrar>();

    private Dictionary<string, Camera> m_SceneCameras = new Dictionary<string, Camera>();
    private List<RenderTexture> m_Textures = new List<RenderTexture>();
}
