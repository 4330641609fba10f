[System.Serializable]
public class GSRaidEventPhase : GSStaticData<GSRaidEventPhase>
{
}
