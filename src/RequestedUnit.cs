/*
 * Records one user's request to borrow a unit that matches a single criterion (class ID, rarity,
 * affinity or race), in a form serialized to and from JSON. FromRestriction builds a request from
 * a CharacterRestriction and stamps it with the current DB time as text. After deserialization or
 * UpdateFromServer, OnDeserialized parses that text into m_RequestedDatetime and clears "none"
 * values. The query methods read the criterion back in a fixed priority (class ID, then rarity,
 * affinity and race) and check it against the local user's units or cached shared units.
 */
using UnityEngine;
using UnityEngine.Assertions;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System;

[Serializable]
public class RequestedUnit
{
    [JsonProperty("userID")]
    private int m_UserID;
    [JsonProperty("userType")]
    private BorrowedUnitData.UserType m_UserType = BorrowedUnitData.UserType.None;
    [JsonProperty("classID")]
    private int m_ClassID;
    [JsonProperty("affinity")]
    private string m_Affinity = string.Empty;
    [JsonProperty("rarity")]
    private int m_Rarity;
    [JsonProperty("race")]
    private string m_Race = string.Empty;
    /// <summary>
    /// This field is not serialized; OnDeserialized derives it from m_Timestamp.
    /// </summary>
    [JsonIgnore]
    private DateTime m_RequestedDatetime;
    [JsonProperty("ts")]
    private string m_Timestamp = string.Empty;

    public RequestedUnit()
    {
    }

    /// <summary>
    /// Copies only the value that matches the restriction's type and leaves the other criteria at 0
    /// or string.Empty, so the priority checks below recover the same kind of rule.
    /// </summary>
    public static RequestedUnit FromRestriction(CharacterRestriction restriction, int userID, BorrowedUnitData.UserType userType)
    {
        RequestedUnit requestedUnit = new RequestedUnit();
        requestedUnit.m_UserID = userID;
        requestedUnit.m_UserType = userType;

        switch(restriction.RestrictionType)
        {
            case CharacterRestrictionType.Character:
                requestedUnit.m_ClassID = CharacterRestriction.GetClassID(restriction);
                break;
            case CharacterRestrictionType.Rarity:
                requestedUnit.m_Rarity = CharacterRestriction.GetRarity(restriction);
                break;
            case CharacterRestrictionType.Affinity:
                requestedUnit.m_Affinity = CharacterRestriction.GetAffinity(restriction);
                break;
            case CharacterRestrictionType.Race:
                requestedUnit.m_Race = CharacterRestriction.GetRace(restriction);
                break;
            default:
                break;
        }

        // Stores the time as text in this fixed format; m_RequestedDatetime is not set here.
        requestedUnit.m_Timestamp = DBTimeHelper.GetCurrentDBDateTime().ToString("yyyy-MM-dd HH:mm:ss");

        return requestedUnit;
    }

    [JsonIgnore]
    public int UserID { get { return m_UserID; } }
    [JsonIgnore]
    public BorrowedUnitData.UserType UserType { get { return m_UserType; } }
    [JsonIgnore]
    public int ClassID { get { return m_ClassID; } }
    [JsonIgnore]
    public string Affinity { get { return m_Affinity; } }
    [JsonIgnore]
    public int Rarity { get { return m_Rarity; } }
    [JsonIgnore]
    public string Race { get { return m_Race; } }
    [JsonIgnore]
    public DateTime RequestedDateTime { get { return m_RequestedDatetime; } }
    /// <summary>
    /// Converts the parsed time with DBTimeHelper and narrows the result to int.
    /// </summary>
    [JsonIgnore]
    public int RequestedTimestamp { get { return (int)DBTimeHelper.ConvertToTimestamp(m_RequestedDatetime); } }

    public string GetCharacterID()
    {
        // Class ID 0 means there is no character criterion, so the lookup is skipped.
        if (0 == m_ClassID)
            return string.Empty;

        GSCharacter character = GSCharacter.ByClassID(m_ClassID);
        return (null != character) ? character.id : string.Empty;
    }

    /// <summary>
    /// Rebuilds a restriction from the first criterion that is set, in priority order, where
    /// numbers count only when above 0. Returns null when every criterion is empty, for example a
    /// request whose "none" affinity was cleared.
    /// </summary>
    public CharacterRestriction GetRestriction()
    {
        if(m_ClassID > 0)
        {
            return CharacterRestriction.FromClassID(m_ClassID);
        }
        else if(m_Rarity > 0)
        {
            return CharacterRestriction.FromRarity(m_Rarity);
        }
        else if(false == string.IsNullOrEmpty(m_Affinity))
        {
            return CharacterRestriction.FromAffinity(m_Affinity);
        }
        else if(false == string.IsNullOrEmpty(m_Race))
        {
            return CharacterRestriction.FromRace(m_Race);
        }

        return null;
    }

    /// <summary>
    /// Uses the same priority as GetRestriction and asks BlitzHelper.currentUser whether it owns a
    /// matching unit; returns false when no criterion is set.
    /// </summary>
    public bool CanLocalUserFulfillRequest()
    {
        if(m_ClassID > 0)
        {
            return BlitzHelper.currentUser.UserHasUnitWithClassID(m_ClassID);
        }
        if(m_Rarity > 0)
        {
            return BlitzHelper.currentUser.UserHasUnitWithRarity(m_Rarity);
        }
        if(false == string.IsNullOrEmpty(m_Affinity))
        {
            return BlitzHelper.currentUser.UserHasUnitWithAffinity(m_Affinity);
        }
        if(false == string.IsNullOrEmpty(m_Race))
        {
            return BlitzHelper.currentUser.UserHasUnitWithRace(m_Race);
        }

        return false;
    }

    /// <summary>
    /// True when any unit the local user has already shared for this request's user type passes the
    /// restriction.
    /// </summary>
    public bool HasLocalUserFulfilledRequest()
    {
        SharedUnit[] sharedUnits = Singleton<UnitBorrowingManager>.Instance.GetCachedLocalUserSharedUnits(m_UserType);
        CharacterRestriction restriction = GetRestriction();
        // With no criterion, no unit can match.
        if(null == restriction)
        {
            return false;
        }
        for(int i = 0; i < sharedUnits.Length; ++i)
        {
            if(false == restriction.IsCharacterRestricted(sharedUnits[i].ToCharacter()))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds a readable label using the same priority; the class ID is shown as the resolved
    /// character ID, which is empty for an unknown class.
    /// </summary>
    public string GetRestrictionString()
    {
        if (m_ClassID > 0)
        {
            return "Character ID: " + GetCharacterID();
        }
        else if (m_Rarity > 0)
        {
            return "Rarity: " + m_Rarity;
        }
        else if (!string.IsNullOrEmpty(m_Affinity))
        {
            return "Affinity: " + m_Affinity;
        }
        else if (!string.IsNullOrEmpty(m_Race))
        {
            return "Race: " + m_Race;
        }

        return "None";
    }

    /// <summary>
    /// Copies the criteria and timestamp but keeps this object's user ID and type, then reruns the
    /// parse and cleanup so that m_RequestedDatetime matches the new timestamp.
    /// </summary>
    public void UpdateFromServer(RequestedUnit fromServer)
    {
        m_ClassID = fromServer.m_ClassID;
        m_Affinity = fromServer.m_Affinity;
        m_Rarity = fromServer.m_Rarity;
        m_Race = fromServer.m_Race;
        m_Timestamp = fromServer.m_Timestamp;
        OnDeserialized();
    }

    /// <summary>
    /// Newtonsoft.Json calls this after it fills the fields, so every deserialized request gets a
    /// parsed date.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        OnDeserialized();
    }

    private void OnDeserialized()
    {
        // An empty or unparseable timestamp is logged and replaced with the current DB time, so
        // RequestedDateTime is never left at its default once this has run.
        if(false == DateTime.TryParse(m_Timestamp, out m_RequestedDatetime))
        {
            Debug.LogErrorFormat("RequestedUnit.OnDeserialized() Could not parse DateTime: {0}", m_Timestamp);
            m_RequestedDatetime = DBTimeHelper.GetCurrentDBDateTime();
        }

        // As the server is unable to return an affinity/race we've attempted to borrow we need to
        // assume the 'none' string sent from the server is a request for either affinity/race, and
        // clear either the m_Affinity or m_Race variables to ensure API compliance.
        if(m_Affinity == "none") { m_Affinity = string.Empty; }
        if(m_Race == "none") { m_Race = string.Empty; }
    }
}
