[System.Serializable]
public class GSRewardEventBattle : GSStaticData<GSRewardEventBattle>
{
}
