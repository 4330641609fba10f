public class TournamentEvent
{
}
