// Which section of the summon result shows.
public partial class subMenu_SummonResult
{
	public enum MenuState
	{
		hideAll,
		heroInfo,
		heroSkills,
		heroDuplicate
	}
}
