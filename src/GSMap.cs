[System.Serializable]
public class GSMap : GSStaticData<GSMap>
{
}
