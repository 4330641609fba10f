// The orders the guild member list can be sorted in.
public partial class menu_GuildMembers
{
	private enum SortType
	{
		Donations,
		Event,
		Rank,
		Trophies
	}
}
