// A developer's test of a map's camera placements along its rails: the map, the settings, boss or
// not, the field of view and perspective shift to try, and the place on the rail (segment and how
// far along it).
public partial class CameraRailTester
{
	public RailManager m_RailManager;
	public RailMovementSettings2 m_RailMovementSettings;
	public bool m_Boss;
	public float m_FOV;
	public float m_PerspectiveShift;
	public int m_SegmentIndex;
	public float m_SegmentPercent;
	public string m_CurrentCameraSettings;

	private int m_CurrentMapID;
	private bool m_BossCheck;
}
