/*
 * Marker placed on the rage boost meter, labelled with its tier's minimum level.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_EventRaidBoostMarker : MonoBehaviour
{
    [SerializeField] private Text m_MultiplierLabel;

    private RaidEvent m_Event;

    public void Setup(RaidEvent raidEvent, GSRaidEventBoostTier tier)
    {
        m_Event = raidEvent;
        m_MultiplierLabel.text = tier.MinLevel.ToString();
    }
}
