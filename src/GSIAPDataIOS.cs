[System.Serializable]
public class GSIAPDataIOS : GSStaticData<GSIAPDataIOS>
{
}
