[System.Serializable]
public class GSEffect : GSStaticData<GSEffect>
{
}
