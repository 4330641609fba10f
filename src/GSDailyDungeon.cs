[System.Serializable]
public class GSDailyDungeon : GSStaticData<GSDailyDungeon>
{
}
