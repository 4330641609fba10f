[System.Serializable]
public class GSDailyDungeonBattle : GSStaticData<GSDailyDungeonBattle>
{
}
