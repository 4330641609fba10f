[System.Serializable]
public class GSStoreEvent : GSStaticData<GSStoreEvent>
{
}
