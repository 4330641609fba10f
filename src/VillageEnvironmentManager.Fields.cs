using UnityEngine;

// VillageEnvironmentManager's fields: where the hero collection and gacha portal cameras stand in
// the village model, their fields of view, the portal's renderers, and the summoning stone that is
// hidden while a summon plays.
public partial class VillageEnvironmentManager
{
	public Transform m_HeroCollectionCameraLocator;
	// Where the hero collection shows the hero, kept in the middle of the visible strip.
	public Transform m_HeroCollectionCharacterLocator;
	public Transform m_GachaPortalCameraLocator;

	public float m_HeroCollectionFOV;
	public float m_GachaPortalFOV;
	// The gacha portal's and its rocks' renderers, whose materials burn in and out.
	public MeshRenderer m_GachaPortalMeshRenderer;
	public MeshRenderer m_GachaPortalRocksMeshRenderer;

	public GameObject m_SummoningStone;
}
