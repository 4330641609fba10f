// The hero collection's tabs, in tab order from PROFILE: the pet bar opens state 5 (PETS) and the
// talent tab state 6 (TALENTS).
public partial class menu_HeroCollections
{
	public enum MenuState
	{
		NONE,
		PROFILE,
		STATS,
		GEAR,
		SKILLS,
		PETS,
		TALENTS
	}
}
