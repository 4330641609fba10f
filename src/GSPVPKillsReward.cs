[System.Serializable]
public class GSPVPKillsReward : GSStaticData<GSPVPKillsReward>
{
}
