using UnityEngine;

// The level up popup: the level up sequence prefab, the sequence made from it, and whether it is
// still animating.
public partial class menu_UserLevelPopup
{
	public LevelUpSequence m_LevelUpPrefab;

	private LevelUpSequence m_LevelUpSequence;
	private bool m_IsAnimating;
}
