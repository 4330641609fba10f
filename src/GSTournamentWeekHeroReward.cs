/// <summary>
/// The generic argument is this type, so the inherited data
/// and lookups hold this type.
/// </summary>
public class GSTournamentWeekHeroReward : GSStaticData<GSTournamentWeekHeroReward>
{
	public int tier;
	public int summonKeyID;
}
