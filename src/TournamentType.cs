// The two leaderboards of a tournament; the names are the reward types of its rewards.
public enum TournamentType
{
	personal = 0,
	guild,
}
