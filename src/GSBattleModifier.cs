using Newtonsoft.Json;

[System.Serializable]
public class GSBattleModifier : GSStaticData<GSBattleModifier>
{
   /// <summary>
   /// The JSON keys come from the attributes, not from the m_ field names.
   /// </summary>
   [JsonProperty("modifierType")]
    public ModifierType     m_ModifierType;
    [JsonProperty("icon")]
   public string            m_Icon = null;
    /// <summary>
    /// Localization Key
    /// </summary>
    [JsonProperty("tooltipID")]
    public string            m_TooltipID = null;
    /// <summary>
    /// uses Skill Target Type
    /// as a modifier is just a pseudo skill
    /// </summary>
    [JsonProperty("skillID")]
    public string           m_SkillID = null;
    [JsonProperty("targetType")]
    public SkillTargetType  m_TargetType;
    /// <summary>
    /// This stays -1 when roundsActive is absent from the JSON.
    /// </summary>
    [JsonProperty("roundsActive")]
    public int              m_RoundsActive = -1;
}
