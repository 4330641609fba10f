/*
 * Applies scene lighting and map-dependent material offsets once, when the component wakes. Awake
 * first unpacks stored renderer data on child mesh renderers, then writes ambient, fog and
 * lightmap values from the inspector fields into Unity's global RenderSettings and
 * LightmapSettings. It then resolves a map ID, from battle data or else from a RailManager on the
 * same object, and passes it to every MeshMaterialOffsetter below this object.
 */
using UnityEngine;

/// <summary>
/// Sets up the environment's renderers, fog, lightmaps and map specific settings
/// </summary>
public partial class EnvironmentManager : MonoBehaviour
{
    /// <summary>
    /// Ambient light is forced to zero intensity and black on every load, whatever the scene had.
    /// </summary>
    private static readonly float AMBIENT_INTENSITY = 0;
    private static readonly Color AMBIENT_COLOR = Color.black;

    [System.Serializable]
    public partial class Lightmap
    {
        public Texture2D m_Far;
        public Texture2D m_Near;
    }

    public float m_FogStart;
    public LightmapsMode m_LightmapsMode;

    public bool m_FogOn = true;
    public Color m_FogColor = Color.white;
    public FogMode m_FogMode = FogMode.ExponentialSquared;
    public float m_FogDensity = 0.015f;
    public float m_FogEnd = 100.0f;

    public Lightmap[] m_Lightmaps = new Lightmap[0];
    public Renderer[] m_ShadowCasters = new Renderer[0];

    /// <summary>
    /// Runs the three setup calls on each RendererInfoStorage that sits on a child MeshRenderer's
    /// object, then disables that storage component so it stays inactive afterwards; renderers
    /// without one are skipped.
    /// </summary>
    private void UnpackRendererInfo()
    {
        // Without the includeInactive argument, renderers on inactive objects are not returned and
        // so are not unpacked.
        MeshRenderer[] handHeldMeshRendererRenderers = transform.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer renderer in handHeldMeshRendererRenderers)
        {
            Core.RendererInfoStorage rendererInfo = renderer.gameObject.GetComponent<Core.RendererInfoStorage>();

            if (rendererInfo == null)
            {
                continue;
            }

            rendererInfo.SetupMeshColliders();
            rendererInfo.SetupShaders();
            rendererInfo.SetupLightmapInfo();
            rendererInfo.enabled = false;
        }
    }

    private void SetupLighting()
    {
        UnpackRendererInfo();
    
        RenderSettings.ambientIntensity = AMBIENT_INTENSITY;
        RenderSettings.ambientLight = AMBIENT_COLOR;

        RenderSettings.fog = m_FogOn;
        RenderSettings.fogColor = m_FogColor;
        RenderSettings.fogMode = m_FogMode;
        RenderSettings.fogDensity = m_FogDensity;
        RenderSettings.fogStartDistance = m_FogStart;
        RenderSettings.fogEndDistance = m_FogEnd;

        string nearName = null;
        string farName = null;

        // One LightmapData per inspector entry, in the same order, so entry i becomes global
        // lightmap index i; an empty array clears the scene's lightmaps.
        LightmapData[] dataArray = new LightmapData[m_Lightmaps.Length];
        for (int index = 0; index < dataArray.Length; ++index)
        {
            dataArray[index] = new LightmapData();
            dataArray[index].lightmapDir = m_Lightmaps[index].m_Near;
            dataArray[index].lightmapColor = m_Lightmaps[index].m_Far;

            // Only the first non-null texture name of each kind is kept for the log line; if none
            // is found, concatenating null prints empty quotes.
            if (nearName == null && m_Lightmaps[index].m_Near != null)
            {
                nearName = m_Lightmaps[index].m_Near.name;
            }

            if (farName == null && m_Lightmaps[index].m_Far != null)
            {
                farName = m_Lightmaps[index].m_Far.name;
            }
        }

        LightmapSettings.lightmaps = dataArray;
        LightmapSettings.lightmapsMode = m_LightmapsMode;

        Debug.Log("EnvironmentManager.SetupLighting: Lighting setup. Sanity checks, near \"" + nearName + "\" \"" + farName + "\".");
    }

    private void ApplyMapSpecificSettings()
    {
        int mapID = BattleInitData.mapID;

        // A negative ID means no map is set; without a RailManager the negative value is passed on
        // unchanged.
        if (mapID < 0)
        {
            // no battle map set, so try to pull one from the loaded data
            RailManager railManager = GetComponent<RailManager>();

            if (railManager != null)
            {
                mapID = railManager.GetMapID();
            }

        }

        // Passing true includes inactive children, unlike the renderer search above.
        MeshMaterialOffsetter[] meshMaterialOffsetters = GetComponentsInChildren<MeshMaterialOffsetter>(true);

        foreach (MeshMaterialOffsetter meshMaterialOffsetter in meshMaterialOffsetters)
        {
            meshMaterialOffsetter.SetOffset(mapID);
        }

    }

    private void Awake()
    {
        SetupLighting();
        ApplyMapSpecificSettings();
    }
}
