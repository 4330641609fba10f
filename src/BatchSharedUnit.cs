/*
 * Holds a slot number paired with a unit ID as a read-only value. Newtonsoft.Json fills the
 * private fields through the JsonConstructor, and the getters are kept out of the JSON.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;

[Serializable]
public struct BatchSharedUnit
{
    [JsonProperty("slot")]
    private int m_Slot;
    [JsonProperty("unitID")]
    private int m_UnitID;

    [JsonConstructor]
    public BatchSharedUnit(int slot, int unitID)
    {
        m_Slot = slot;
        m_UnitID = unitID;
    }

    [JsonIgnore]
    public int Slot { get { return m_Slot; } }
    [JsonIgnore]
    public int UnitID { get { return m_UnitID; } }
}
