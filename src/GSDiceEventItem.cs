[System.Serializable]
public class GSDiceEventItem : GSStaticData<GSDiceEventItem>
{
}
