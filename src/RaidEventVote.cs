/*
 * Holds one guild member's vote for another user in a raid event phase and maps it to and from
 * JSON. The private fields carry the JSON names, and the read-only getters are marked to be
 * skipped. Create fills every field at once; after that, only the vote can change, through
 * UpdateVote.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class RaidEventVote
{
    [JsonProperty("guildID")]
    int m_GuildID;

    [JsonProperty("eventID")]
    string m_EventID = string.Empty;

    [JsonProperty("phase")]
    [JsonConverter(typeof(EnumJsonConverter<GSRaidEventPhase.TitanPhase>))]
    GSRaidEventPhase.TitanPhase m_Phase = GSRaidEventPhase.TitanPhase.Invalid;

    [JsonProperty("voterUserID")]
    int m_VoterUserID;

    [JsonProperty("votedForUserID")]
    int m_VotedForUserID;

    [JsonProperty("vote")]
    int m_Vote;

    /// <summary>
    /// The empty constructor lets the JSON deserializer build an instance before it fills the
    /// fields.
    /// </summary>
    public RaidEventVote()
    {
        
    }

    public static RaidEventVote Create(int guildID, string eventID, GSRaidEventPhase.TitanPhase phase, 
        int voterUserID, int votedForUserID, int vote)
    {
        return new RaidEventVote
        {
            m_GuildID = guildID,
            m_EventID = eventID,
            m_Phase = phase,
            m_VoterUserID = voterUserID,
            m_VotedForUserID = votedForUserID,
            m_Vote = vote
        };
    }

    [JsonIgnore]
    public int GuildID
    {
        get
        {
            return m_GuildID;
        }
    }

    [JsonIgnore]
    public string EventID
    {
        get
        {
            return m_EventID;
        }
    }

    [JsonIgnore]
    public GSRaidEventPhase.TitanPhase Phase
    {
        get
        {
            return m_Phase;
        }
    }

    [JsonIgnore]
    public int VoterUserID
    {
        get
        {
            return m_VoterUserID;
        }
    }

    [JsonIgnore]
    public int VotedForUserID
    {
        get
        {
            return m_VotedForUserID;
        }
    }

    [JsonIgnore]
    public int Vote
    {
        get
        {
            return m_Vote;
        }
    }

    internal void UpdateVote (int vote)
    {
        // Values are clamped to -1..1, so 5 becomes 1 and -3 becomes -1.
        m_Vote = Mathf.Clamp(vote, -1, 1);
    }
}
