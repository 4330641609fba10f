[System.Serializable]
public class GSIAP : GSStaticData<GSIAP>
{
}
