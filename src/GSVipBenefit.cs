[System.Serializable]
public class GSVipBenefit : GSStaticData<GSVipBenefit>
{
}
