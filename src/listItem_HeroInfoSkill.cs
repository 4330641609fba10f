/*
 * Shows one skill icon for a character and opens a tooltip when clicked. Setup works out whether
 * the character's awakened level has reached the skill's unlock level. A locked skill gets a
 * desaturated icon and its lock overlay. The tooltip pairs the skill's description with an
 * optional coloured cooldown line.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

[RequireComponent(typeof(Button))]
public partial class listItem_HeroInfoSkill : MonoBehaviour
{
    private void Awake()
    {
        m_Button = GetComponent<Button>();

        m_Button.onClick.AddListener(OnButtonClicked);
    }

    public void Setup(Character character, Skill skill)
    {
        m_Character = character;
        m_Skill = skill;

        // A missing character or skill hides the entry and skips the rest of setup.
        if (m_Character == null || m_Skill == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // For example, awakened level 2 against a required level 3 leaves the skill locked.
        m_SkillUnlocked = m_Character.awakenedLevel >= m_Skill.awakenLevel;

        m_SkillImage.SetSprite(m_Skill.img);

        if (m_SkillUnlocked == false)
        {
            // The material is only set when the skill is locked. An unlocked skill keeps the
            // image's current material.
            m_SkillImage.myImg.material = m_DesaturateMaterial;
        }

        if (m_LockedContainer != null)
        {
            m_LockedContainer.SetActive(m_SkillUnlocked == false);
        }
    }

    void OnButtonClicked()
    {
        var tooltip = new GSTooltip
        {
            localizedHeaderText = m_Skill.localizedDisplayName.ToUpper(),
            localizedInfoText = GetTooltipInfoText(),
            image = m_Skill.img,
        };

        Tooltip.Get().OpenTooltip(tooltip);
    }

    private string GetTooltipInfoText()
    {
        string desc = m_Skill.localizedDescription;

        string colorCode = ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow);

        string extraText = string.Empty;

        if (m_Skill.cooldown > 0)
        {
            extraText = "\n" + string.Format(ScriptLocalization.TXT_SCRIPTS_Skills_CooldownTurns, m_Skill.cooldown);
        }

        // The colour tag wraps only the cooldown line, for example "\nCooldown" text in yellow.
        // With no cooldown, it wraps an empty string after the description.
        string format = "{0}<color=#{1}>{2}</color>";

        return string.Format(format, desc, colorCode, extraText);
    }
}
