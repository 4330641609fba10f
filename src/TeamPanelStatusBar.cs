/// <summary>
/// The status effect bar of a team panel (DMStatusBar).
/// </summary>
public class TeamPanelStatusBar : DMStatusBar
{
}
