/*
 * Sets the village's hero collection and gacha portal field of view to 60.
 */
using UnityEngine;

public partial class VillageEnvironmentManager : EnvironmentManager
{
	public VillageEnvironmentManager(): base()
	{
		m_HeroCollectionFOV = 60f;
		m_GachaPortalFOV = 60f;
	}
}
