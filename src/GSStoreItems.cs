[System.Serializable]
public class GSStoreItems : GSStaticData<GSStoreItems>
{
}
