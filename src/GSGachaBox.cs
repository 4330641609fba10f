[System.Serializable]
public class GSGachaBox : GSStaticData<GSGachaBox>
{
}
