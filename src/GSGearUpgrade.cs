[System.Serializable]
public class GSGearUpgrade : GSStaticData<GSGearUpgrade>
{
}
