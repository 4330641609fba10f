[System.Serializable]
public class GSCharacter : GSStaticData<GSCharacter>
{
}
