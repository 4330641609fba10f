[System.Serializable]
public class GSDraftDungeonReward : GSStaticData<GSDraftDungeonReward>
{
}
