[System.Serializable]
public class GSInvasionEventNotes : GSStaticData<GSInvasionEventNotes>
{
}
