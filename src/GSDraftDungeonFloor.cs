[System.Serializable]
public class GSDraftDungeonFloor : GSStaticData<GSDraftDungeonFloor>
{
}
