using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is a simplier example of a Character Portrait.
/// The Portrait contains:
/// - Character Image
/// - Rarity Image
/// - Power Text
/// - Power Plus Image (used to show when we are adding a Manticore or other enhancing effect)
/// - Max Level Image (used to show when a character is already max level)
/// - Desaturator - used when the character is currently selected or is invisible)
/// </summary>
public partial class SimpleCharacterPortrait : MonoBehaviour
{
    public SpriteSwapper m_CharacterImage;
    public SpriteSwapper m_RarityImage;
    public SpriteSwapper m_iconPlus;
    public UIDesaturater m_desaturator;

    public TooltipButton m_TooltipButton;

    [SerializeField]
    private GameObject m_PowerPanel;

    [SerializeField]
    private GameObject m_MaxLevelPanel;

    [SerializeField]
    private Text m_PowerText;

    public SpriteSwapper m_TokenFrame;

    // Contains skin objects that swaps out for legendary heroes
    [SerializeField]
    private GameObject[] m_GeneralSkin = new GameObject[0];

    [SerializeField]
    private GameObject[] m_LegendarySkin = new GameObject[0];

    private static readonly string EMPTY_SLOT = "PvP_Empty_Slot";

    public RectTransform GetRectTransform()
    {
        return transform as RectTransform;
    }

    /// <summary>
    /// This hides rarity, power, max level and both skin sets. Every optional field is
    /// null-checked, but m_CharacterImage must be assigned.
    /// </summary>
    public void InitializeEmpty()
    {
        m_CharacterImage.SetSprite(EMPTY_SLOT);
        if (m_RarityImage != null)
        {
            m_RarityImage.gameObject.SetActive(false);
        }
        if (m_PowerPanel != null)
        {
            m_PowerPanel.SetActive(false);
        }
        if (m_MaxLevelPanel != null)
        {
            m_MaxLevelPanel.SetActive(false);
        }
        foreach (GameObject item in m_GeneralSkin)
        {
            item.SetActive(false);   
        }
        foreach (GameObject item in m_LegendarySkin)
        {
            item.SetActive(false);
        }
    }

    /// <summary>
    /// Initialize the Portrait for the following Character
    /// </summary>
    /// <param name="character"></param>
    public void InitializeCharacter(Character character)
    {
        // The static initialize hides the power and max-level panels, so they are re-shown after
        // it. Max level shows when the level is at or above maxLevel.
        InitializeStaticCharacter(character);
        if (m_PowerPanel != null)
        {
            m_PowerPanel.SetActive(true);
        }
        if (m_MaxLevelPanel != null)
        {
            m_MaxLevelPanel.SetActive(character.level >= character.maxLevel);
        }
        if (m_PowerText != null)
        {
            // Power is rounded to the nearest whole number before it is formatted.
            LocUtil.AssignText(m_PowerText, GameUtil.FormatNumber(Mathf.RoundToInt(character.displayPower)));
        }
    }

    /// <summary>
    /// Initializes the 'empty card' look.
    /// </summary>
    /// <param name="affinity">The affinity name form the empty card.</param>
    public void InitializeAffinity(string affinity)
    {
        // Empty or unknown affinity ids are rejected before any UI is touched.
        if (Core.Str.IsEmpty(affinity) || !GSStaticData<GSAffinity>.IDExists(affinity))
        {
            Debug.LogError(Core.Str.Build("SimpleCharacterPortrait.Initialize: Invalid affinity \"", affinity, "\"."));
            return;
        }

        if (m_PowerPanel != null)
        {
            m_PowerPanel.SetActive(false);
        }
        if (m_MaxLevelPanel != null)
        {
            m_MaxLevelPanel.SetActive(false);
        }
        if (m_RarityImage != null)
        {
            m_RarityImage.gameObject.SetActive(false);
        }

        // The sprite name is "Frame_" followed by the affinity id, exactly as passed in.
        m_CharacterImage.SetSprite("Frame_" + affinity);
        if (m_RarityImage != null)
        {
            m_RarityImage.enabled = false; // NOTE: No idea why we enable and disable this.
        }
    }

    /// <summary>
    /// Initialize the Portrait for the following Character (GSCharacter)
    /// </summary>
    /// <param name="character"></param>
    public void InitializeStaticCharacter(GSCharacter character)
    {
        if (character == null)
        {
            Debug.LogError("SimpleCharacterPortrait.Initialize: Character is null.");
            return;
        }

        if (m_PowerPanel != null)
        {
            m_PowerPanel.SetActive(false);
        }
        if (m_MaxLevelPanel != null)
        {
            m_MaxLevelPanel.SetActive(false);
        }

        m_CharacterImage.SetSprite(character.image);
        if (m_RarityImage != null)
        {
            m_RarityImage.gameObject.SetActive(true);
            m_RarityImage.SetSprite(character.rarityIcon);
        }

        // File out which skin to use for the hero
        var isLegendary = character.rarity == GSCharacter.Rarity.Legendary;
        foreach (var item in m_GeneralSkin)
        {
            item.SetActive(!isLegendary);
        }
        foreach (var item in m_LegendarySkin)
        {
            item.SetActive(isLegendary);
        }

        // This replaces any inspector-assigned desaturator with the one on this object.
        m_desaturator = GetComponent<UIDesaturater>();

    }

    public void InitializeItemPortrait(int itemID)
    {

        m_RarityImage.gameObject.SetActive(false);
        // File out which skin to use for the dice (dice are only owned by general and not plus users)
        foreach (var item in m_GeneralSkin)
        {
            item.SetActive(true);
        }
        foreach (var item in m_LegendarySkin)
        {
            item.SetActive(false);
        }
        //need to do a byID search -- just compares obvs doesn't search the server for us
        if (itemID == subMenu_HeroPicker.WHITE_DICE_ID)
        {
            m_CharacterImage.SetSprite("3x_dice");
        }
        else if (itemID == subMenu_HeroPicker.GOLD_DICE_ID)
        {
            m_CharacterImage.SetSprite("10x_dice");
        }
    }

    public void Desaturate(bool enable)
    {
        // The desaturator is looked up lazily when none has been assigned yet.
        if (m_desaturator == null)
        {
            m_desaturator = GetComponent<UIDesaturater>();
        }

        m_desaturator.SetGreyscaled(enable);
    }
}
