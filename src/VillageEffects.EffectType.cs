// The village's effect prefabs; a value is the effect's index in m_effectsList.
public partial class VillageEffects
{
	public enum EffectType
	{
		confetti,
		lvlUpSmall,
		rankUp,
		rankUpSmall,
		magicPurpleFlashSmall,
		magicPurpleFlashDouble,
		FX_Magic_YellowFlash_Small,
		FX_Magic_RankUp,
		FX_Magic_Awakening_Particles
	}
}
