/*
 * Instantiates the village model prefab, looks up its environment manager and child camera, and
 * snapshots the scene's current lightmaps into m_LightmapsVillage. InstantiateAssets has to run
 * before SetSceneLightMapsToVillage, which assigns that stored array back to LightmapSettings and
 * switches the lightmap mode.
 */
using UnityEngine;

public partial class VillageModelAssetHandler : MonoBehaviour {
	
	public static string VillageModelAssetName { get { return GSProperties.ByIdAsString(VILLAGE_MODEL_ASSET_NAME_PROPERTY); } }

	public void InstantiateAssets(GameObject villagePrefab)
	{
		//Attach Assets here.
		while (villagePrefab == null)
		{
			return;
		}

		//Loading Village Model
		m_VillageModel = GameObject.Instantiate(villagePrefab) as GameObject;
		m_VillageModel.gameObject.SetActive(true);
		m_VillageModel.name = "VillageModel";

		//Initializing Environment manager.
		m_EnvironmentManager = m_VillageModel.GetComponent<VillageEnvironmentManager>();
		if (m_EnvironmentManager == null)
		{
			Debug.LogError ("The village model doesn't have a VillageEnvironmentManager on it.");
		}
		
		// Builds a separate array with one new LightmapData per current scene lightmap, holding
		// that lightmap's direction and color textures, so the village lighting can be reapplied
		// later.
		m_LightmapsVillage = new LightmapData[LightmapSettings.lightmaps.Length];

		for(int i = 0; i < m_LightmapsVillage.Length; i++)
		{
			m_LightmapsVillage[i] = new LightmapData();
			m_LightmapsVillage[i].lightmapDir = LightmapSettings.lightmaps[i].lightmapDir;
			m_LightmapsVillage[i].lightmapColor = LightmapSettings.lightmaps[i].lightmapColor;
		}

		m_VillageCamera = m_VillageModel.GetComponentInChildren<Camera>();
	}

	void ShaderFix (GameObject parentObj)
	{
	}

	public void SetSceneLightMapsToVillage()
	{
		LightmapSettings.lightmaps = m_LightmapsVillage;
		LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;
	}
}
