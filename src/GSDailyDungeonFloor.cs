[System.Serializable]
public class GSDailyDungeonFloor : GSStaticData<GSDailyDungeonFloor>
{
}
