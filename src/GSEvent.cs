[System.Serializable]
public class GSEvent<T> : GSStaticData<T> where T : GSStaticData
{
}
