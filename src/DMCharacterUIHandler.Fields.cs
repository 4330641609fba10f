using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The panel over one battle character: its health bar, health text, status bar, strong/weak
// markers, affinity image and name, the parents they are moved under, and whether it shows.
public partial class DMCharacterUIHandler
{
    public static readonly float FADE_DURATION;
    public static readonly float RAID_EVENT_SCALE;

    public DMHealthBar m_HealthBar;
    public Transform m_HealthBarParent;
    public Text m_HealthText;
    public Transform m_HealthTextParent;
    public bool m_DontReposition;
    public DMStatusBar m_StatusBar;
    public Transform m_StatusBarParent;
    public DMStrongWeakIndicators m_StrongWeakIndicators;
    public Transform m_IndicatorParent;
    public SpriteSwapper propertyImage;
    public Text m_NameText;
    public Button m_SelectCharacterButton;

    public bool m_Hide;

    private BattleCharacter m_BattleCharacter;
    private RectTransform m_RectTransform;
    private Rect m_ScreenRect;
    private bool m_Visible;
    private List<Transform> m_HandledTransforms = new List<Transform>();
    private List<UITintable> m_HandledTints = new List<UITintable>();
}
