using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class ProgressionEventGoal
{

	//////////////////////////////
    //Vars from JSON
    //Static data sent down from server
    //Use JsonPropertyAttribute if your member name doesn't match the json name
    //////////////////////////////

    [JsonProperty("collected")]
    private bool m_Collected;

    /// <summary>
    /// Read-only from outside; only SetCollected can change it, and only to true.
    /// </summary>
    public bool Collected { get { return m_Collected; } }

    //////////////////////////////////////////
    //PUBLIC
    //////////////////////////////////////////
    public void SetCollected()
    {
        // One-way flag with no reset, so a collected goal stays collected until data is reloaded.
        m_Collected = true;
    }   
}
