[System.Serializable]
public class GSProgressionEventGoal : GSStaticData<GSProgressionEventGoal>
{
}
