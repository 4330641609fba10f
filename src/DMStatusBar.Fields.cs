using System.Collections.Generic;
using UnityEngine;

// The row of status effect panels under a character's health bar.
public partial class DMStatusBar
{
    public DMStatusPanel m_StatusPanelPrefab;
    public Transform m_StatusPanelParent;
    public bool m_DontFilter;

    protected BattleCharacter m_BattleCharacter;
    private List<DMStatusPanel> m_ActiveStatusPanels = new List<DMStatusPanel>();
    private bool m_FilteringStatusEffects = true;
}
