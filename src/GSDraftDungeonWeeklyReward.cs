[System.Serializable]
public class GSDraftDungeonWeeklyReward : GSStaticData<GSDraftDungeonWeeklyReward>
{
}
