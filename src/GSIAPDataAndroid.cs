[System.Serializable]
public class GSIAPDataAndroid : GSStaticData<GSIAPDataAndroid>
{
}
