/*
 * Instantiates the village model prefab, locates its VillageEnvironmentManager and camera, and
 * copies the scene's current lightmaps. SetSceneLightMapsToVillage later puts that copy back into
 * LightmapSettings. InstantiateAssets must run first, because it fills the array that the restore
 * assigns.
 */
using UnityEngine;

public class VillageModelAssetHandler : MonoBehaviour
{
	public const string VILLAGE_MODEL_ASSET_NAME_PROPERTY = "village model asset name";
	public VillageEnvironmentManager m_EnvironmentManager;

	public static string VillageModelAssetName
	{
		get
		{
			// Looked up in the server properties on every access, using the key above.
			return GSProperties.ByIdAsString(VILLAGE_MODEL_ASSET_NAME_PROPERTY);
		}
	}
	[System.NonSerialized]
	public GameObject m_VillageModel;
	[System.NonSerialized]
	public Camera m_VillageCamera;
	private LightmapData[] m_LightmapsVillage;
	private LightmapData[] m_LightmapsInterior;

	private bool m_StartedLoading = false;

	public void InstantiateAssets(GameObject villagePrefab)
	{
		// A null prefab returns at once, so the model, camera and lightmap fields keep their
		// previous values.
		while (villagePrefab == null)
		{
			return;
		}

		m_VillageModel = Object.Instantiate<GameObject>(villagePrefab);
		m_VillageModel.gameObject.SetActive(true);
		m_VillageModel.name = "VillageModel";
		m_EnvironmentManager = m_VillageModel.GetComponent<VillageEnvironmentManager>();
		if (m_EnvironmentManager == null)
		{
			Debug.LogError("The village model doesn't have a VillageEnvironmentManager on it.");
		}

		// Copies the colour and direction textures into new LightmapData objects, so the snapshot
		// reflects the lightmaps active at this moment and later changes to LightmapSettings do
		// not alter it.
		m_LightmapsVillage = new LightmapData[LightmapSettings.lightmaps.Length];
		for (int i = 0; i < m_LightmapsVillage.Length; ++i )
		{
			m_LightmapsVillage[i] = new LightmapData();
			m_LightmapsVillage[i].lightmapDir = LightmapSettings.lightmaps[i].lightmapDir;
			m_LightmapsVillage[i].lightmapColor = LightmapSettings.lightmaps[i].lightmapColor;
		}

		m_VillageCamera = m_VillageModel.GetComponentInChildren<Camera>();
	}

	private void ShaderFix(GameObject parentObj)
	{
	}

	public void SetSceneLightMapsToVillage()
	{
		LightmapSettings.lightmaps = m_LightmapsVillage;
		// Forces non-directional mode, so the copied direction textures go unused while these
		// lightmaps are applied.
		LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;
	}
}
