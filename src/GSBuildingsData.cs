// The village's buildings.
[System.Serializable]
public class GSBuildingsData : GSStaticData<GSBuildingsData>
{
	public enum BuildingType
	{
		/// <summary>
		/// 0 is what an unset value reads as.
		/// </summary>
		None = 0,
		GuildHub,
		GuildTitan,
	}
}
