[System.Serializable]
public class GSSkill : GSStaticData<GSSkill>
{
}
