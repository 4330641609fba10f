[System.Serializable]
public class GSVipTier : GSStaticData<GSVipTier>
{
}
