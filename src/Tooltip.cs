/*
 * Shows one tooltip at a time, taken either by ID from the tooltip database or as a GSTooltip
 * object, and hides it on tap, on Escape or when a timer runs out. A non-embedded instance
 * registers itself as the static instance that Get returns; embedded ones are reached only through
 * a direct reference. Opening closes the current tooltip first, picks a layout (hero card, hero
 * token, image or full text), forces a canvas layout pass, places the panel at the pointer or at
 * an override point, and then animates the panel in. m_CurrentTooltip is the open or closed state
 * that IsOpen, Update and CloseTooltip all share.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
    #region Static
    /// <summary>
    /// Set in Awake only by non-embedded instances, and cleared in OnDestroy only by the instance
    /// that set it.
    /// </summary>
    static Tooltip s_Singleton = null;
    #endregion

    #region Public Members
    public bool m_EmbeddedTooltip = false;
    public bool m_CloseOnTap = true;
    public ZoopAnimation m_MainPanel;
    public Text m_FullHeaderText;
    public Text m_FullInfoText;
    public Text m_SectionalHeaderText;
    public Text m_SectionalInfoText;
    public Text m_QuantityText;
    public SpriteSwapper m_Image;
    public SimpleCharacterPortrait m_HeroCard;
    public GameObject m_HeroToken;
    public SpriteSwapper m_HeroTokenImage;
    public VerticalLayoutGroup m_VerticalLayoutGroup;
    #endregion

    #region Private Members
    /// <summary>
    /// (-1, -1) marks that there is no override. Any other value is used once as the anchored
    /// position by PositionTooltipAtTap, which then resets it to (-1, -1).
    /// </summary>
    private Vector2 m_PositionOverride = Vector2.one * -1; 
    private RectTransform m_TooltipRectTransform;
    private RectTransform m_MainPanelRectTransform;
    private GSTooltip m_CurrentTooltip;
    /// <summary>
    /// Remaining seconds before the tooltip closes by itself. Null means there is no timer.
    /// CloseTooltip clears it, so a timer is only set after the tooltip has opened.
    /// </summary>
    private float? m_TooltipTimer;
    #endregion

    #region Public Interface
    public static bool Exists()
    {
        return s_Singleton != null;
    }

    public static Tooltip Get()
    {
        return s_Singleton;
    }

    public void OpenTooltip(string tooltipID)
    {
        GSTooltip tooltip = GSTooltip.ByID(tooltipID);
        if (tooltip == null)
        {
            Debug.LogError($"Tooltip.OpenTooltip: Tooltip id \"{tooltipID}\" on GameObject {name} does not exist in the tooltip database.", gameObject);
            return;
        }

        OpenTooltip(tooltip);
    }

    /// <summary>
    /// Returns without touching the tooltip that is already shown when CanBeShown is false.
    /// Otherwise the previous tooltip is closed first, so it is marked as seen and its timer is
    /// dropped before the new one replaces it.
    /// </summary>
    public void OpenTooltip(GSTooltip tooltip)
    {
        if (!tooltip.CanBeShown())
        {
            return;
        }

        CloseTooltip();

        DisplayTooltip(tooltip);
    }

    public void OpenTooltip(string tooltipId, Vector3 position)
    {
        Canvas canvas = GetComponent<Canvas>();
        // The screen position is divided by the canvas scale factor. For example, (800, 600) at
        // scale factor 2 becomes (400, 300) in canvas units.
        m_PositionOverride = position / canvas.scaleFactor;
        OpenTooltip(tooltipId);
    }

    public void OpenTooltip(string tooltipID, float duration)
    {
        // The timer is set after opening, since CloseTooltip clears it, and only if this tooltip
        // is the one now shown.
        OpenTooltip(tooltipID);
        if (m_CurrentTooltip != null && m_CurrentTooltip.id == tooltipID)
        {
            m_TooltipTimer = duration;
        }
    }

    public void OpenTooltip(GSTooltip tooltip, float duration)
    {
        OpenTooltip(tooltip);
        // This is a reference comparison. If CanBeShown rejected the tooltip, m_CurrentTooltip is
        // still the previous one or null, and no timer is set.
        if (m_CurrentTooltip == tooltip)
        {
            m_TooltipTimer = duration;
        }
    }

    public void CloseTooltip()
    {
        // The tooltip is marked as seen on every close, whether the close comes from a tap, from a
        // timer, from OnDisable or from opening another tooltip.
        if (m_CurrentTooltip != null)
        {
            m_CurrentTooltip.MarkAsSeen();
        }
        m_TooltipTimer = null;
        m_CurrentTooltip = null;
        // OnDisable reaches the else branch, because the object is already inactive at that point.
        // In that case the panel is switched off directly instead of through the animated
        // ZoopEvent close.
        if (gameObject.activeInHierarchy)
        {
            m_MainPanel.ZoopEvent(false);
        }
        else
        {
            m_MainPanel.gameObject.SetActive(false);
        }
    }

    public bool IsOpen()
    {
        return (m_CurrentTooltip != null);
    }

    #endregion
    
    #region Private Methods
    private void DisplayTooltip(GSTooltip tooltip)
    {
        if (tooltip == null)
        {
            return;
        }
        m_CurrentTooltip = tooltip;

        // Precedence is hero card, then hero token, then image, then plain full text. Each richer
        // layout calls InitializeSectionalText first, because that call hides every optional
        // element. The matching Set method then turns on just the one it needs.
        if (!Str.IsEmpty(m_CurrentTooltip.heroCard))
        {
            InitializeSectionalText(m_CurrentTooltip);
            SetHeroCard(m_CurrentTooltip);
        }
        else if (!Str.IsEmpty(m_CurrentTooltip.heroToken))
        {
            InitializeSectionalText(m_CurrentTooltip);
            SetHeroToken(m_CurrentTooltip);
        }
        else if (!Str.IsEmpty(m_CurrentTooltip.image))
        {
            InitializeSectionalText(m_CurrentTooltip);
            SetImage(m_CurrentTooltip);
        }
        else
        {
            InitializeFullText(m_CurrentTooltip);
        }

        // The panel is briefly activated and the canvases are rebuilt so that the panel's rect
        // size reflects the new text. PositionTooltipAtTap reads that size for its clamping, and
        // ZoopEvent(true) then handles the visible opening.
        m_MainPanel.gameObject.SetActive(true);
        Canvas.ForceUpdateCanvases();
        m_MainPanel.gameObject.SetActive(false);
        // Embedded tooltips keep their layout position and are never moved to the pointer.
        if (!m_EmbeddedTooltip)
        {
            PositionTooltipAtTap();
        }
        m_MainPanel.ZoopEvent(true);
    }

    private void PositionTooltipAtTap()
    {
        if (m_TooltipRectTransform == null)
        {
            m_TooltipRectTransform = GetComponent<RectTransform>();
        }

        if (m_MainPanelRectTransform == null)
        {
            m_MainPanelRectTransform = m_MainPanel.GetComponent<RectTransform>();
        }

        float scale = Core.Util.GetCanvasScale(m_TooltipRectTransform);
        // Without an override, the position is taken from the mouse position in canvas units and
        // offset 5 left and 5 up. The result is clamped so the panel stays 2 units inside the
        // screen. Example: scale 2, mouse (400, 300), screen 1920x1080, panel 300x200 gives x =
        // 195 clamped to [302, 958] = 302, and y = 155 within [2, 338] = 155.
        m_TooltipRectTransform.anchoredPosition = (m_PositionOverride == Vector2.one * -1) ? new Vector2(Mathf.Clamp(Input.mousePosition.x / scale - 5.0f, m_MainPanelRectTransform.rect.width + 2.0f, Screen.width / scale - 2.0f),
                                                                                                Mathf.Clamp(Input.mousePosition.y / scale + 5.0f, 2.0f, Screen.height / scale - m_MainPanelRectTransform.rect.height - 2.0f))
                                                                                        : m_PositionOverride;
        m_PositionOverride = Vector2.one * -1;
    }

    private void InitializeFullText(GSTooltip tooltip)
    {
        if (tooltip == null)
        {
            return;
        }

        m_FullHeaderText.gameObject.SetActive(true);
        m_FullInfoText.gameObject.SetActive(true);
        m_SectionalHeaderText.gameObject.SetActive(false);
        m_SectionalInfoText.gameObject.SetActive(false);
        m_Image.gameObject.SetActive(false);
        m_QuantityText.gameObject.SetActive(false);
        m_HeroCard.gameObject.SetActive(false);
        m_HeroToken.gameObject.SetActive(false);

        if (m_VerticalLayoutGroup != null)
        {
            // The full-text layout is centred with a small left padding. The sectional layout
            // instead uses left alignment with a wider padding of 120, which leaves room for the
            // image, token or card.
            m_VerticalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
            m_VerticalLayoutGroup.padding.left = 16;
        }

        LocUtil.AssignText(m_FullHeaderText, tooltip.localizedHeaderText);
        LocUtil.AssignText(m_FullInfoText, tooltip.localizedInfoText);
    }

    private void InitializeSectionalText(GSTooltip tooltip)
    {
        if (tooltip == null)
        {
            return;
        }

        m_FullHeaderText.gameObject.SetActive(false);
        m_FullInfoText.gameObject.SetActive(false);
        m_SectionalHeaderText.gameObject.SetActive(true);
        m_SectionalInfoText.gameObject.SetActive(true);
        m_QuantityText.gameObject.SetActive(false);
        m_Image.gameObject.SetActive(false);
        m_HeroCard.gameObject.SetActive(false);
        m_HeroToken.gameObject.SetActive(false);

        if (m_VerticalLayoutGroup != null)
        {
            m_VerticalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
            m_VerticalLayoutGroup.padding.left = 120;
        }

        LocUtil.AssignText(m_SectionalHeaderText, tooltip.localizedHeaderText);
        LocUtil.AssignText(m_SectionalInfoText, tooltip.localizedInfoText);
    }

    private void SetImage(GSTooltip tooltip)
    {
        if (tooltip == null)
        {
            return;
        }

        // The quantity text is shown only when the tooltip has one, and is given its content here.
        m_QuantityText.text = tooltip.quantityText;
        m_QuantityText.gameObject.SetActive(!Str.IsEmpty(tooltip.quantityText));
        m_Image.gameObject.SetActive(true);
        m_Image.SetSprite(tooltip.image, false);
    }

    private void SetHeroToken(GSTooltip tooltip)
    {
        if (tooltip == null)
        {
            return;
        }

        // Same quantity handling as SetImage. An unknown character ID is logged, and the token
        // object stays active with whatever sprite it had before.
        m_QuantityText.text = tooltip.quantityText;
        m_QuantityText.gameObject.SetActive(!Str.IsEmpty(tooltip.quantityText));
        m_HeroToken.gameObject.SetActive(true);
        GSCharacter character = GSCharacter.ByID(tooltip.heroToken);
        if (character == null)
        {
            Debug.LogError("Tooltip.InitializeWithHeroToken: Invalid character id \"" + tooltip.heroToken + "\" for hero token on tooltip with id \"" + tooltip.id + "\"");
        }
        else
        {
            m_HeroTokenImage.SetSprite(character.image, false);
        }
    }

    private void SetHeroCard(GSTooltip tooltip)
    {
        if (tooltip == null)
        {
            return;
        }

        // The card is activated even when the character lookup fails. In that case it keeps its
        // earlier content, and only an error is logged.
        m_HeroCard.gameObject.SetActive(true);
        GSCharacter character = GSCharacter.ByID(tooltip.heroCard);
        if (character == null)
        {
            Debug.LogError("Tooltip.InitializeWithHeroToken: Invalid character id \"" + tooltip.heroCard + "\" for hero card on tooltip with id \"" + tooltip.id + "\"");
        }
        else
        {
            m_HeroCard.InitializeStaticCharacter(character);
        }
    }
    #endregion

    #region MonoBehaviour Overrides
    void Awake()
    {
        if (!m_EmbeddedTooltip)
        {
            s_Singleton = this;
        }
        // The panel starts hidden. The first DisplayTooltip call shows it.
        m_MainPanel.gameObject.SetActive(false);
    }

    void OnDisable()
    {
        CloseTooltip();
    }

    void OnDestroy()
    {
        if (s_Singleton == this)
        {
            s_Singleton = null;
        }
    }

    void Update()
    {
        if (m_CurrentTooltip == null)
        {
            return;
        }

        // A tap or Escape takes priority over the timer. The tooltip closes on the same frame and
        // the timer is not advanced.
        if (m_CloseOnTap && (UnityEngine.Input.GetMouseButtonDown(0) || UnityEngine.Input.GetKeyUp(KeyCode.Escape)))
        {
            CloseTooltip();
        }
        else if (m_TooltipTimer.HasValue) //If there is a timer on the tooltip, update it
        {
            // Unscaled time is used, so the countdown keeps running when Time.timeScale is 0.
            // Clamping at 0 ensures the check below fires. For example, a 2 s duration closes on
            // the first frame where the accumulated unscaled time reaches 2 s.
            m_TooltipTimer = Mathf.Max(0f, m_TooltipTimer.Value - Time.unscaledDeltaTime);
            if (m_TooltipTimer <= 0f)
            {
                CloseTooltip();
            }
        }
    }
    #endregion
}
