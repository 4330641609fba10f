[System.Serializable]
public class GSPersonalEvent : GSStaticData<GSPersonalEvent>
{
}
