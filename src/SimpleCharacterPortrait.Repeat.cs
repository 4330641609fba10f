/*
 * A portrait slot that can show an empty slot, a character, static character data, an affinity
 * frame or a dice item. Each initializer sets the main sprite and toggles the rarity icon, power
 * and max-level panels and the two skin sets. InitializeCharacter builds on
 * InitializeStaticCharacter and then adds power and the max-level badge. Desaturate greys the
 * portrait through a UIDesaturater, which is cached on first use.
 */
using Core;
using DB;
using Spine.Unity;
using Spine.Unity.Modules;
using UnityEngine;
using UnityEngine.UI;

public partial class SimpleCharacterPortrait : MonoBehaviour 
{
    /// <summary>
    /// Sprite name shown by InitializeEmpty.
    /// </summary>
    private static readonly string EMPTY_SLOT = "PvP_Empty_Slot";

    public RectTransform GetRectTransform()
    {
        return transform as RectTransform;
    }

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

        foreach (GameObject go in m_GeneralSkin)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in m_LegendarySkin)
        {
            go.SetActive(false);
        }
    }

    public void InitializeCharacter(Character character)
    {
        InitializeStaticCharacter(character);

        if (m_PowerPanel != null)
        {
            m_PowerPanel.SetActive(true);
        }

        if (m_MaxLevelPanel != null)
        {
            // The badge shows once level reaches or passes maxLevel.
            m_MaxLevelPanel.SetActive(character.level >= character.maxLevel);
        }

        if (m_PowerText != null)
        {
            // Power is rounded to the nearest whole number before formatting, so 1234.6 shows as
            // 1235 in the game's number format.
            LocUtil.AssignText(m_PowerText, GameUtil.FormatNumber(Mathf.RoundToInt(character.displayPower)));
        }
    }

    public void InitializeAffinity(string affinity)
    {
        // Empty or unknown affinity IDs are logged and leave the portrait as it was.
        if (Str.IsEmpty(affinity) || !GSStaticData<GSAffinity>.IDExists(affinity))
        {
            Debug.LogError(Str.Build("SimpleCharacterPortrait.Initialize: Invalid affinity \"", affinity, "\"."));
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

        // The frame sprite is named "Frame_" plus the affinity ID.
        m_CharacterImage.SetSprite("Frame_" + affinity);

        if (m_RarityImage != null)
        {
            m_RarityImage.enabled = false;
        }

    }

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

        // Legendary characters show only the legendary skin objects; all others show only the
        // general ones.
        bool legendary = character.rarity == GSRarity.Legendary;
        foreach (GameObject go in m_GeneralSkin)
        {
            go.SetActive(!legendary);
        }

        foreach (GameObject go in m_LegendarySkin)
        {
            go.SetActive(legendary);
        }

        // Cached here so Desaturate need not look it up.
        m_desaturator = GetComponent<UIDesaturater>();
    }

    public void InitializeItemPortrait(int itemID)
    {
        m_RarityImage.gameObject.SetActive(false);
        foreach (GameObject go in m_GeneralSkin)
        {
            go.SetActive(true);
        }

        foreach (GameObject go in m_LegendarySkin)
        {
            go.SetActive(false);
        }

		// Only the two dice IDs change the image; any other ID keeps the previous sprite.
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
        // Fetched here as well, for when Desaturate runs before InitializeStaticCharacter.
        if (m_desaturator == null)
            m_desaturator = GetComponent<UIDesaturater>();

        m_desaturator.SetGreyscaled(enable);
    }


}
