[System.Serializable]
public class GSLeaderboardEvent : GSStaticData<GSLeaderboardEvent>
{
}
