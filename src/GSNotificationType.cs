[System.Serializable]
public class GSNotificationType : GSStaticData<GSNotificationType>
{
}
