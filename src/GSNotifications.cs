[System.Serializable]
public class GSNotifications : GSStaticData<GSNotifications>
{
}
