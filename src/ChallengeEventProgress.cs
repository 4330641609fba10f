public class ChallengeEventProgress
{
}
