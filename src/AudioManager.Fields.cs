using UnityEngine;

// How long the game state has lasted, the shortest gap between two village music triggers, whether
// slow motion is on, and whether the missing mixer has been logged.
public partial class AudioManager
{
	[SerializeField]
	private float m_villageMusicMinDelay;

	private float m_stateTime;
	private bool m_isSlomoActive;
	private bool debug;
}
