[System.Serializable]
public class GSEffectType : GSStaticData<GSEffectType>
{
}
