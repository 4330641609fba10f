/*
 * Reapplies renderer settings kept in serialized fields to the Renderer, MeshFilter and
 * MeshCollider on the same object. The three Setup methods are independent of each other: each
 * returns early when the component it needs is missing, and none relies on another having run.
 */
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Renderer settings saved with an environment mesh that bundles don't carry over: its
    /// lightmap slot, whether it needs a mesh collider, and its shaders (looked up again by name).
    /// </summary>
    public class RendererInfoStorage : MonoBehaviour
    {
        [SerializeField]
        private int m_LightmapIndex = -1;
        [SerializeField]
        private Vector4 m_LightmapScaleOffset = new Vector4(1, 1, 0, 0);
        [SerializeField]
        private bool m_AddMeshCollider;

        public void SetupMeshColliders()
        {
            // Skips when no collider is wanted or one is already present, so repeated calls never
            // add a second collider.
            if (!m_AddMeshCollider || GetComponent<MeshCollider>() != null)
            {
                return;
            }
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            MeshCollider meshCollider = gameObject.AddComponent<MeshCollider>();
            // Without a MeshFilter the collider is still added, but no mesh is assigned to it
            // here.
            if (meshFilter != null)
            {
                meshCollider.sharedMesh = meshFilter.sharedMesh;
            }
        }

        public void SetupShaders()
        {
            Renderer meshRenderer = GetComponent<Renderer>();
            if (meshRenderer == null)
            {
                return;
            }
            foreach (Material material in meshRenderer.sharedMaterials)
            {
                if (material == null || material.shader == null)
                {
                    continue;
                }
                // Looking the shader up again by its own name swaps in the shader of that name
                // found at run time; when none is found, the material keeps the shader it has.
                Shader shader = Shader.Find(material.shader.name);
                if (shader != null)
                {
                    material.shader = shader;
                }
            }
        }

        public void SetupLightmapInfo()
        {
            Renderer meshRenderer = GetComponent<Renderer>();
            if (meshRenderer == null)
            {
                return;
            }
            meshRenderer.lightmapIndex = m_LightmapIndex;
            meshRenderer.lightmapScaleOffset = m_LightmapScaleOffset;
        }
    }
}
