// A developer's test of a map's formations: the map's rails and rail settings, which side and
// whether boss, and what was last looked up (to redo it when one of them changes).
public partial class FormationTester
{
	public RailManager m_RailManager;
	public RailMovementSettings2 m_RailMovementSettings;
	public bool m_Player;
	public bool m_Boss;
	public string m_CurrentFormationSettings;

	private Formation2 m_Formation;
	private int m_CurrentMapID;
	private int m_CharacterCountCheck;
	private bool m_PlayerCheck;
	private bool m_BossCheck;
}
