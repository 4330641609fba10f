using UnityEngine;
using UnityEngine.UI;

// The boss intro test scene: the intros to try (each a map, a boss and its intro controller), the
// player characters placed on the map, the button copied for each intro, and the map and boss of the
// intro being played.
public partial class IntroTestManager
{
	public partial class IntroTest
	{
		public GameObject m_BossPrefab;
		public IntroController m_IntroControllerPrefab;
	}

	public IntroTest[] m_TestIntros;
	public GameObject[] m_TestCharacters;
	public Button m_TestButtonSample;

	private RailManager m_Map;
	private GameObject m_Boss;
}
