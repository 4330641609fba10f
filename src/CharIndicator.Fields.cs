using UnityEngine;

// The ring under a character: one reticle for each state (unselected, selected or on its turn, for
// heroes and enemies), the one shown, and the animator that pulses it.
public partial class CharIndicator
{
	private enum ReticleShown
	{
		CharacterUnselected,
		EnemySelected,
		EnemyTurn,
		HeroSelected,
		HeroTurn
	}

	public GameObject m_CharacterUnselected;
	public GameObject m_EnemySelected;
	public GameObject m_EnemyUnselected;
	public GameObject m_EnemyTurn;
	public GameObject m_HeroSelected;
	public GameObject m_HeroUnselected;
	public GameObject m_HeroTurn;
	public Animator animator;

	private GameObject[] m_Indicators;
	private ReticleShown currentReticle;
}
