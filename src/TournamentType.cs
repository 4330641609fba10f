public enum TournamentType
{
}
