// The hero collection's tabs, in tab order from PROFILE.
public partial class menu_HeroCollections
{
	public enum MenuState
	{
		NONE,
		PROFILE,
		STATS,
		GEAR,
		SKILLS,
		TALENTS,
		PETS
	}
}
