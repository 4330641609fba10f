[System.Serializable]
public class GSTalentPreset : GSStaticData<GSTalentPreset>
{
}
