/*
 * Tab button for one titan phase of a raid event. Setup labels it with the phase number, sets the
 * titan icon from the event's affinity, and stores a callback that receives the phase on click.
 * SetActive only toggles an inactive overlay, not the tab's own GameObject.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RaidEventGuildTeamsTab : MonoBehaviour
{
    /// <summary>
    /// Filled with the event's TitanAffinity to form the sprite name.
    /// </summary>
    private const string ICON_FORMAT = "Award_Titan_{0}";
    
    // Serialized variables
    [SerializeField] private Button m_Button = null;
    [SerializeField] private SpriteSwapper m_TitanImage = null;
    [SerializeField] private GameObject m_InactiveObject = null;
    [SerializeField] private Text m_Text = null;
    
    // Unserialized variables
    private RaidEventData m_EventData = null;
    private GSRaidEventPhase.TitanPhase m_Phase;
    private Action<GSRaidEventPhase.TitanPhase> m_OnClickCallback = null;

    public GSRaidEventPhase.TitanPhase Phase
    {
        get { return m_Phase; }
    }

    private void Awake()
    {
        // Added once; a click uses whatever phase and callback Setup stored most recently.
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    public void Setup(RaidEventData eventData, GSRaidEventPhase.TitanPhase phase, Action<GSRaidEventPhase.TitanPhase> onClick)
    {
        m_EventData = eventData;
        m_Phase = phase;
        m_OnClickCallback = onClick;
        
        m_Text.text = LocUtil.Localize("TXT_UI_RaidEvent_TitanPhase", (int)m_Phase + 1); // Phase is 0 indexed, but should display 1 indexed
        string spriteName = string.Format(ICON_FORMAT, m_EventData.Event.TitanAffinity);
        m_TitanImage.SetSprite(spriteName, false);
    }

    public void SetActive(bool state)
    {
        // The overlay is shown when the state is false and hidden when it is true.
        m_InactiveObject.SetActive(!state);
    }

    private void OnButtonClicked()
    {
        // Clicks before Setup, or when the callback is null, do nothing.
        if (m_OnClickCallback != null)
        {
            m_OnClickCallback(m_Phase);
        }
    }
}
