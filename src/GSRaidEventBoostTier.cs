[System.Serializable]
public class GSRaidEventBoostTier : GSStaticData<GSRaidEventBoostTier>
{
}
