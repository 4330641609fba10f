using UnityEngine;
using System;

public partial class EnvironmentManager : MonoBehaviour{

	/// <summary>
	/// Ambient is forced to zero and black, so scene lighting comes only from the lightmaps
	/// assigned below and lights.
	/// </summary>
	static readonly float AMBIENT_INTENSITY = 0f;
	static readonly Color AMBIENT_COLOR = Color.black;

	/// <summary>
	/// Runs over every child MeshRenderer, including inactive ones' children only if active;
	/// renderers without a RendererInfoStorage are skipped.
	/// </summary>
	private void UnpackRendererInfo()
	{
		foreach (MeshRenderer rend in transform.GetComponentsInChildren<MeshRenderer>()) 
		{
			Core.RendererInfoStorage infoStore = rend.gameObject.GetComponent <Core.RendererInfoStorage>();
			if (null == infoStore)  {
				// Not all meshes have lighting info
				continue;
			}

			// Unpack former EnvironmentMeshRenderInfo to setup shaders and lighting

			// Ensure collider
			infoStore.SetupMeshColliders();

			// Setup shader
			infoStore.SetupShaders();

			// Setup lightmapping
			infoStore.SetupLightmapInfo();

			// Ensure we cannot unpack this mesh renderer more than once
			// In conjuction with SimpleBattleCamera we're being multithread
			// per instructed with the BundleAdditive. The side-effects of this
			// is however that we're inadvertedly calling Awake() on this class
			// multiple times. Apparantly no actual overriding happens if we
			// unpack the MeshRenderInfo wo/ consequences. However, it may cause
			// issues if we're unpacking every single item twice, so let's be
			// safe for now and make sure we're not doing that.
			infoStore.enabled = false;
		}
	}

	/// <summary>
	/// Applies fog and ambient settings globally through RenderSettings, so the last
	/// EnvironmentManager to wake wins.
	/// </summary>
	private void SetupLighting()
	{
		UnpackRendererInfo();

		// Setup lighting
		RenderSettings.ambientIntensity = AMBIENT_INTENSITY;
		RenderSettings.ambientLight = AMBIENT_COLOR;
		RenderSettings.fog = m_FogOn;
		RenderSettings.fogColor = m_FogColor;
		RenderSettings.fogMode = m_FogMode;
		RenderSettings.fogDensity = m_FogDensity;
		RenderSettings.fogStartDistance = m_FogStart;
		RenderSettings.fogEndDistance = m_FogEnd;

		// Names of the first assigned maps, logged below as a sanity check
		string nearTestDebug = null;
		string farTestDebug = null;

		// Convert to Unitys lightmap data type
		var b = new LightmapData[m_Lightmaps.Length];
		for(int i = 0; i < b.Length; i++){
			b[i] = new LightmapData();
			// Near maps go into the directional slot and far maps into the color slot; swapping
			// them changes how baked lighting reads.
			b[i].lightmapDir = m_Lightmaps[i].m_Near;
			b[i].lightmapColor = m_Lightmaps[i].m_Far;

			// Remember the first near and far map names for the log
			if (nearTestDebug == null && m_Lightmaps[i].m_Near != null) {
				nearTestDebug = m_Lightmaps[i].m_Near.name;
			}
			if (farTestDebug == null && m_Lightmaps[i].m_Far != null) {
				farTestDebug = m_Lightmaps[i].m_Far.name;
			}
		}

		// Replaces the whole lightmap array; the length follows m_Lightmaps, so an empty array
		// clears all lightmaps.
		LightmapSettings.lightmaps = b;
		LightmapSettings.lightmapsMode = m_LightmapsMode;

		Debug.Log ("EnvironmentManager.SetupLighting: Lighting setup. Sanity checks, near \"" + nearTestDebug + "\" \"" + farTestDebug + "\".");
	}
	
	/// <summary>
	/// A negative BattleInitData.mapID falls back to the RailManager on this object; without one,
	/// the negative id is passed on and only matching offset states apply.
	/// </summary>
	private void ApplyMapSpecificSettings()
	{
		int mapID = BattleInitData.mapID;
		
		if( mapID < 0 ) {
			RailManager railManager = GetComponent<RailManager>();
			if( railManager != null ) {
				mapID = railManager.GetMapID();
			}
		}
		
		// Passing true includes inactive children, so disabled meshes still get their offset
		// before being shown.
		foreach (MeshMaterialOffsetter offsetter in GetComponentsInChildren<MeshMaterialOffsetter>(true)) {
			offsetter.SetOffset(mapID);
		}
	}

	[Serializable]
	public partial class Lightmap{}
	
	/// <summary>
	/// Lighting is set up before map offsets; both run once per Awake.
	/// </summary>
	void Awake()
	{		
		SetupLighting();
		ApplyMapSpecificSettings();
	}
}
