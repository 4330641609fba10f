[System.Serializable]
public class GSTalent : GSStaticData<GSTalent>
{
}
