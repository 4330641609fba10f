public class ChallengeEvent
{
}
