/*
 * Looks up cameras by name and gives each one a render texture on request. Awake sets the static
 * instance and fills the name map from the preattached entries. After that, callers register,
 * retarget, move or deactivate cameras by name, and unknown names are ignored or give null. Each
 * texture made here is kept in m_Textures, so it is released and destroyed when its camera loses
 * it or when the manager is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class CameraManager : MonoBehaviour
{
    public static CameraManager Instance { get { return s_Instance; } }

    void Awake()
    {
        // Instance returns the CameraManager that ran Awake most recently.
        s_Instance = this;

        for (int i = 0 ; i < m_PreattatchedCameras.Count ; i++ )
        {
            // If a name is listed twice, the first camera is kept and later ones are skipped.
            if ( !m_SceneCameras.ContainsKey(m_PreattatchedCameras[i].m_RegisteredName))
            {
                m_SceneCameras.Add(m_PreattatchedCameras[i].m_RegisteredName, m_PreattatchedCameras[i].m_Camera );
            }
        }
    }

    public void RegisterCamera(string name, Camera camera )
    {
        // If the name is already registered, the existing camera stays and the new one is ignored.
        if (!m_SceneCameras.ContainsKey(name))
            m_SceneCameras.Add(name, camera);
    }

    public void DeregisterCamera(string cameraName)
    {
        if (m_SceneCameras.ContainsKey(cameraName))
        {
            Camera cam = m_SceneCameras[cameraName];
            // The texture is freed before the name is dropped, because nothing else could free it
            // once the name is gone.
            RemoveRenderTexture(cam);
            m_SceneCameras.Remove(cameraName);
        }
    }

    public Texture MakeRenderTexture(string cameraName, int width, int height, int depth)
    {
        if (!m_SceneCameras.ContainsKey(cameraName))
            return null;


        Camera cam = m_SceneCameras[cameraName];

        // The old texture is destroyed here, so a Texture returned by an earlier call for this
        // camera no longer works.
        if (cam.targetTexture != null)
            RemoveRenderTexture(cam);

        // For example, (256, 256, 16) gives a 256x256 target with a 16-bit depth buffer.
        RenderTexture finalTexture = new RenderTexture(width, height, depth);
        m_Textures.Add(finalTexture);
        cam.targetTexture = finalTexture;
        cam.gameObject.SetActive(true);
        return cam.targetTexture;
    }

    public void DeactivateCamera(string cameraName)
    {
        if (!m_SceneCameras.ContainsKey(cameraName))
            return;

        Camera cam = m_SceneCameras[cameraName];
        RemoveRenderTexture(cam);
        cam.gameObject.SetActive(false);
    }

    void RemoveRenderTexture(Camera cam)
    {
        if (cam.targetTexture != null)
        {
            RenderTexture tex = cam.targetTexture;
            // A target texture that was not made here is still released and destroyed; it just
            // isn't in the list.
            if (m_Textures.Contains(tex))
                m_Textures.Remove(tex);
            cam.targetTexture = null;
            tex.Release();
            Destroy(tex);
        }
    }

    public void ChangeCameraDimensions(string cameraName, Vector3 pos, Quaternion rot, float size)
    {
        if (!m_SceneCameras.ContainsKey(cameraName))
            return;

        Camera cam = m_SceneCameras[cameraName];
        cam.transform.position = pos;
        cam.transform.rotation = rot;
        cam.orthographicSize = size;
    }

    public Camera GetCamera(string cameraName)
    {
        if (!m_SceneCameras.ContainsKey(cameraName))
            return null;

        return m_SceneCameras[cameraName];
    }

    void OnDestroy()
    {
        PurgeRenderTextures();
    }

    /// <summary>
    /// Camera targets are cleared first so that no camera is left pointing at a texture destroyed
    /// below.
    /// </summary>
    void PurgeRenderTextures()
    { 
        if (m_SceneCameras != null)
        {
            foreach (Camera cam in m_SceneCameras.Values)
            {
                if (cam == null)
                {
                    continue;
                }
                    
                cam.targetTexture = null;
            }
        }

        if (m_Textures != null)
        {
            for (int i = 0; i < m_Textures.Count; i++)
            {
                RenderTexture tex = m_Textures[i];
                if (tex == null)
                {
                    continue;
                }
                tex.Release();
                Destroy(tex);
            }

            // The list is emptied after the loop, so a second purge does nothing.
            m_Textures.Clear();
        }
    }
}
