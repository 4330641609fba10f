[System.Serializable]
public class GSEventPointRules : GSStaticData<GSEventPointRules>
{
}
