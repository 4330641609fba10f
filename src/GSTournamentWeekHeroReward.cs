/// <summary>
/// The generic argument is GSBigTournamentWeekReward rather than this type, so the inherited data
/// and lookups hold that type.
/// </summary>
public class GSTournamentWeekHeroReward : GSStaticData<GSBigTournamentWeekReward>
{
	public int tier;
	public int summonKeyID;
}
