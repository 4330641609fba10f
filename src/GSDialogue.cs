[System.Serializable]
public class GSDialogue : GSStaticData<GSDialogue>
{
}
