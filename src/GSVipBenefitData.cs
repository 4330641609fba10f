/*
 * Holds per-benefit VIP settings deserialized from JSON and answers lookups by benefit type
 * through a static dictionary built on demand. ByBenefitType calls InitByBenefitType, which on
 * first use indexes every entry in the base class's data by its benefit field; later lookups reuse
 * that index until OnClearStaticCache nulls it, so the next lookup rebuilds it from the data then
 * loaded.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

/// <summary>
/// Stores vip-benefit related data per <see cref="GSVipBenefit.BenefitType"/>
/// </summary>
[Serializable]
public class GSVipBenefitData : GSStaticData<GSVipBenefitData>
{
    // static-query cache
    private static Dictionary<GSVipBenefit.BenefitType, GSVipBenefitData> s_ByBenefitType;

    /// <summary>
    /// The benefit type is read through an enum converter and is also the key of the lookup cache.
    /// </summary>
    [JsonProperty("benefitType")]
    [JsonConverter(typeof(EnumJsonConverter<GSVipBenefit.BenefitType>))]
    private GSVipBenefit.BenefitType m_Benefit;

    [JsonProperty("accumulationType")]
    [JsonConverter(typeof(EnumJsonConverter<AccumulationType>))]
    private AccumulationType m_Accumulation;

    [JsonProperty("displayAccumulationType")]
    [JsonConverter(typeof(EnumJsonConverter<AccumulationType>))]
    private AccumulationType m_DisplayAccumulation;

    [JsonProperty("displayPriority")]
    private int m_DisplayPriority = 0;

    [JsonProperty("nameLoc")]
    private string m_NameLoc = string.Empty;

    [JsonProperty("descriptionLoc")]
    private string m_DescriptionLoc = string.Empty;

    [JsonProperty("longDescriptionLoc")]
    private string m_LongDescriptionLoc = string.Empty;

    [JsonProperty("tooltipActiveBenefit")]
    private string m_ActiveBenefitTooltipID = string.Empty;

    [JsonProperty("tooltipLockedBenefit")]
    private string m_LockedBenefitTooltipID = string.Empty;

    // Public==============================================================================
    public enum AccumulationType {
        Invalid,
        MaxValue,
        Cumulative,
    }

    // c-tors/d-tors=================================================================================
    public GSVipBenefitData(){ /* used for deserialization */ }

    // public statics================================================================================
    public static GSVipBenefitData ByBenefitType(GSVipBenefit.BenefitType type)
    {
        InitByBenefitType ();
        GSVipBenefitData rval = null;
        // TryGetValue leaves rval null when no entry has this type, so callers get null instead of
        // an exception.
        s_ByBenefitType.TryGetValue (type, out rval);
        return rval;
    }

    // public properties================================================================================
    [JsonIgnore] public GSVipBenefit.BenefitType Benefit { get { return m_Benefit; } }
    [JsonIgnore] public AccumulationType Accumulation { get { return m_Accumulation; } }
    [JsonIgnore] public AccumulationType DisplayAccumulation { get { return m_DisplayAccumulation; } }
    [JsonIgnore] public int DisplayPrioroty { get { return m_DisplayPriority; } }
    /// <summary>
    /// The name is localized on every read, while the description keys are returned raw for callers
    /// to localize.
    /// </summary>
    [JsonIgnore] public string LocalizedName { get { return LocUtil.Localize(m_NameLoc); } }
    [JsonIgnore] public string DescriptionLocKey { get { return m_DescriptionLoc; } }
    [JsonIgnore] public string LongDescriptionLocKey { get { return m_LongDescriptionLoc; } }
    [JsonIgnore] public string ActiveBenefitTooltipID { get { return m_ActiveBenefitTooltipID; } }
    [JsonIgnore] public string LockedBenefitTooltipID { get { return m_LockedBenefitTooltipID; } }

    // privates=====================================================================================
    private static void InitByBenefitType()
    {
        // The index is built only once; a non-null dictionary, even an empty one, is reused as it
        // is.
        if (s_ByBenefitType != null) {
            return;
        }

        s_ByBenefitType = new Dictionary<GSVipBenefit.BenefitType, GSVipBenefitData> ();
        foreach (var kvp in GSStaticData<GSVipBenefitData>.data) {
            // Assigning through the indexer means that when two entries share a benefit type, the
            // one enumerated last wins instead of throwing as Add would.
            s_ByBenefitType [kvp.Value.m_Benefit] = kvp.Value;
        }
    }

    protected override void OnClearStaticCache() {
        // Nulling the index makes the next ByBenefitType call rebuild it from the data held at
        // that time.
        s_ByBenefitType = null;
    }
}
