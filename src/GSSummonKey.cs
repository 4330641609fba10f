[System.Serializable]
public class GSSummonKey : GSStaticData<GSSummonKey>
{
}
