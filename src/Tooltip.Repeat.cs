/*
 * Presents one tooltip record at a time, found by id or passed in, in one of four layouts picked
 * by which of its hero card, hero token and image fields is filled. Opening closes the current
 * tooltip first, which marks it as seen and clears any auto-close timer. DisplayTooltip then fills
 * the panel, positions it at the tap or at a stored override unless the tooltip is embedded, and
 * animates it in. Update closes it on a tap or Escape when m_CloseOnTap is set, or else counts the
 * optional timer down.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Core;

// This class manages the presentation of a tooltip with small header, small info text.
// Any other UI element (Image, QuantityText, HeroCard) can be optionally be displayed.
public partial class Tooltip : MonoBehaviour
{
	// Statics...
	private static Tooltip s_Singleton;

	//---------------------------------------------------------------------------------------------
	public static bool Exists()
	{
		return s_Singleton != null;
	}

	//---------------------------------------------------------------------------------------------
	public static Tooltip Get()
	{
		return s_Singleton;
	}

    // ------------------------------------------------------------------------
    public void OpenTooltip( string tooltipID )
    {
        GSTooltip tooltip = GSStaticData<GSTooltip>.ByID(tooltipID);
        if ( null == tooltip )
        {
            Debug.LogError(string.Format("Tooltip.OpenTooltip: Tooltip id \"{0}\" on GameObject {1} does not exist in the tooltip database.", tooltipID, gameObject.name), gameObject);
            return;
        }

        OpenTooltip(tooltip);
    }

    // ------------------------------------------------------------------------
    public void OpenTooltip( GSTooltip tooltip )
    {
        // A tooltip that reports it cannot be shown leaves the current one open.
        if (!tooltip.CanBeShown())
        {
            return;
        }

        CloseTooltip();

        DisplayTooltip(tooltip);
    }

    // ------------------------------------------------------------------------
    // special case for positioned popup tooltps (star altar reward points)
    public void OpenTooltip( string tooltipId, Vector3 position)
    {
        // remember position overrides
        Canvas canvas = GetComponent<Canvas>();
        // Converts the screen position into canvas units; the value stays stored until
        // PositionTooltipAtTap uses it and resets it to the (-1, -1) sentinel.
        m_PositionOverride = (Vector2)position / canvas.scaleFactor;

        OpenTooltip(tooltipId);
    }

    // ------------------------------------------------------------------------
	public void OpenTooltip( string tooltipID, float duration ) 
	{
		// The timer is set after opening, since CloseTooltip clears it, and only if this tooltip
		// is the one now shown.
		OpenTooltip(tooltipID);
		if (m_CurrentTooltip != null && m_CurrentTooltip.id == tooltipID)
		{
			m_TooltipTimer = duration;
		}
	}

	//---------------------------------------------------------------------------------------------
	public void OpenTooltip( GSTooltip tooltip, float duration )
	{
		OpenTooltip(tooltip);
		// Compares references, so the timer is set only when this exact record is the one now
		// displayed, not merely one with the same id.
		if (m_CurrentTooltip != null && m_CurrentTooltip == tooltip)
		{
			m_TooltipTimer = duration;
		}
	}

    // ------------------------------------------------------------------------
    public void CloseTooltip()
    {
		// Marked before the field is cleared below, which would lose the record.
		if (m_CurrentTooltip != null)
		{
			// Mark all info as seen on the client for this tooltip
			m_CurrentTooltip.MarkAsSeen();
		}
        m_TooltipTimer = null;
        m_CurrentTooltip = null;

        // ZoopEvent(false) is used only while this object is active in the hierarchy; otherwise,
        // as when called from OnDisable, the panel is switched off directly.
        if (gameObject.activeInHierarchy)
        {
            m_MainPanel.ZoopEvent(false);
        }
        else
        {
            m_MainPanel.gameObject.SetActive(false);
        }
    }

    // ------------------------------------------------------------------------
    public bool IsOpen()
    {
        // True from the point DisplayTooltip stores the record until CloseTooltip clears it.
        return null != m_CurrentTooltip;
    }

    // ------------------------------------------------------------------------
    private void DisplayTooltip( GSTooltip tooltip )
    {
        if ( null == tooltip )
        {
            return;
        }

        // Save the tooltip we're about to display
        m_CurrentTooltip = tooltip;

        // The order sets precedence: a hero card wins over a hero token, which wins over an image,
        // and only a tooltip with none of these gets the full-text layout.
        if (!Str.IsEmpty(m_CurrentTooltip.heroCard))
        {

            InitializeSectionalText(m_CurrentTooltip);

            SetHeroCard(m_CurrentTooltip);
        }
        else if(!Str.IsEmpty(m_CurrentTooltip.heroToken))
        {
            InitializeSectionalText(m_CurrentTooltip);

            SetHeroToken(m_CurrentTooltip);
        }
        else if ( !Str.IsEmpty(m_CurrentTooltip.image) )
        {
            InitializeSectionalText(m_CurrentTooltip);

            SetImage(m_CurrentTooltip);
        }
        else
		{
            InitializeFullText(m_CurrentTooltip);
		}

        // The panel is switched on for one forced canvas update so its rect has the size of the
        // new content before PositionTooltipAtTap reads it, then off again for ZoopEvent(true) to
        // bring it in.
        m_MainPanel.gameObject.SetActive(true);
        Canvas.ForceUpdateCanvases();
        m_MainPanel.gameObject.SetActive(false);

		// The embedded tooltips get position from the parent panel, any positioning done here is ignored
		if (!m_EmbeddedTooltip)
		{
			PositionTooltipAtTap();
		}

        m_MainPanel.ZoopEvent(true);
    }

    // ------------------------------------------------------------------------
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

        float scale = Util.GetCanvasScale(m_TooltipRectTransform);
        // The sentinel (-1, -1) means no override; otherwise the tap point in canvas units is
        // moved 5 left and 5 up and clamped, so with scale 1, a 1280×720 screen, a 400×150 panel
        // and a tap at (100, 700), x = 95 rises to 402 and y = 705 drops to 568.
        m_TooltipRectTransform.anchoredPosition = m_PositionOverride != Vector2.one * -1 ? m_PositionOverride   // star altar rewards
                                                : new Vector2(Mathf.Clamp(Input.mousePosition.x / scale - 5.0f, m_MainPanelRectTransform.rect.width + 2, Screen.width / scale - 2),  // clamp both ways
                                                    Mathf.Clamp(Input.mousePosition.y / scale + 5.0f, 2, Screen.height / scale - m_MainPanelRectTransform.rect.height - 2));
        // Reset after every use so an override applies to one opening only.
        m_PositionOverride = Vector2.one * -1;
    }

    // ------------------------------------------------------------------------
    private void InitializeFullText( GSTooltip tooltip )
    {
        if ( null == tooltip )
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
            // Full text centres the children with a left padding of 16 while the sectional layout
            // uses left alignment and 120, so each path sets both values on the shared group.
            m_VerticalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
            m_VerticalLayoutGroup.padding.left   = 16;
        }

		LocUtil.AssignText(m_FullHeaderText, tooltip.localizedHeaderText);
		LocUtil.AssignText(m_FullInfoText, tooltip.localizedInfoText);
    }

    // ------------------------------------------------------------------------
    private void InitializeSectionalText( GSTooltip tooltip )
    {
        if ( null == tooltip )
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
            m_VerticalLayoutGroup.padding.left   = 120;
        }

        LocUtil.AssignText(m_SectionalHeaderText, tooltip.localizedHeaderText);
        LocUtil.AssignText(m_SectionalInfoText, tooltip.localizedInfoText);
    }

    // ------------------------------------------------------------------------
    private void SetImage( GSTooltip tooltip )
    {
        if ( null == tooltip )
        {
            return;
        }

        m_QuantityText.gameObject.SetActive(!Str.IsEmpty(tooltip.quantityText));
        m_QuantityText.text = tooltip.quantityText;
        m_Image.gameObject.SetActive(true);

        m_Image.SetSprite(tooltip.image);
    }

    // ------------------------------------------------------------------------
    private void SetHeroToken( GSTooltip tooltip )
    {
        if ( null == tooltip )
        {
            return;
        }

        m_QuantityText.gameObject.SetActive(!Str.IsEmpty(tooltip.quantityText));
        m_QuantityText.text = tooltip.quantityText;
        m_HeroToken.gameObject.SetActive(true);

        // The token is activated before the lookup, so an unknown character id leaves it visible
        // with whatever sprite it had; the error names both ids.
        GSCharacter character = GSStaticData<GSCharacter>.ByID(tooltip.heroToken);
        if (character == null)
        {
            Debug.LogError("Tooltip.InitializeWithHeroToken: Invalid character id \"" + tooltip.heroToken + "\" for hero token on tooltip with id \"" + tooltip.id + "\"");
            return;
        }

        m_HeroTokenImage.SetSprite(character.image);
    }

    // ------------------------------------------------------------------------
    private void SetHeroCard( GSTooltip tooltip )
    {
        if ( null == tooltip )
        {
            return;
        }

        // As with the token, the card object is shown before the character lookup can fail.
        m_HeroCard.gameObject.SetActive(true);

        GSCharacter character = GSStaticData<GSCharacter>.ByID(tooltip.heroCard);
        if (character == null)
        {
            Debug.LogError("Tooltip.InitializeWithHeroToken: Invalid character id \"" + tooltip.heroCard + "\" for hero card on tooltip with id \"" + tooltip.id + "\"");
            return;
        }

        m_HeroCard.InitializeStaticCharacter(character);
    }

    //---------------------------------------------------------------------------------------------
    void Awake() 
	{
        // Embedded tooltips stay out of the singleton, so Get and Exists refer only to a
        // free-standing one.
        if (!m_EmbeddedTooltip)
        {
		    s_Singleton = this;
        }
		m_MainPanel.gameObject.SetActive(false);
	}

    // ------------------------------------------------------------------------
    void OnDisable()
    {
        // Closing on disable marks the record seen and clears the timer, so a re-enabled tooltip
        // starts with nothing open.
        CloseTooltip();
    }

    //---------------------------------------------------------------------------------------------
    void OnDestroy() 
	{
		// Clears the singleton only when it is this instance, so destroying an embedded or
		// replaced tooltip leaves the registered one in place.
		if (s_Singleton == this)
		{
			s_Singleton = null;
		}
	}

	//---------------------------------------------------------------------------------------------
	void Update() 
	{
        if ( null == m_CurrentTooltip )
        {
            return;
        }

        // Tap closing takes priority: when m_CloseOnTap is set and a tap or Escape arrives, the
        // timer is not advanced that frame.
        if ( m_CloseOnTap && ( Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape) ) )
        {
            CloseTooltip();
        }
        else if ( m_TooltipTimer != null )
		{
			// Decrement tooltip timer
			m_TooltipTimer = Mathf.Max(0.0f, (float)m_TooltipTimer - Time.unscaledDeltaTime);

			// The countdown uses unscaled time, so it keeps running while the time scale is zero;
			// a 3-second timer at 60 frames per second closes the tooltip after about 180 frames,
			// and the clamp keeps it from going below 0.
			if (m_TooltipTimer <= 0.0f)
			{
				CloseTooltip();
			}
		}
	}
}
