/*
 * Shows one skill icon for a character and greys it out with a lock overlay when the character's
 * awakened level is below the skill's awaken level. A click opens a tooltip with the skill's name
 * in upper case, its description and a cooldown footer. The click handler reads m_Skill, so Setup
 * must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

[RequireComponent(typeof(Button))]
public partial class listItem_HeroInfoSkill : MonoBehaviour
{
    #region Unity Lifecycle

    private void Awake()
    {
        m_Button = GetComponent<Button>();
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    #endregion // Unity Lifecycle

    public void Setup(Character character, Skill skill)
    {
        m_Character = character;
        m_Skill = skill;
        
        // If either value is null the item is hidden. Hiding it also keeps the click handler,
        // which reads m_Skill, from being reached.
        if( m_Character == null || m_Skill == null )
        {
            gameObject.SetActive(false);
            return;
        }
        
        // The level comparison is inclusive. For example, awakenedLevel 3 against awakenLevel 3
        // unlocks the skill, while awakenedLevel 2 leaves it locked.
        m_SkillUnlocked = m_Character.awakenedLevel >= m_Skill.awakenLevel;
        
        m_SkillImage.SetSprite( m_Skill.img );
        if (!m_SkillUnlocked)
        {
            m_SkillImage.myImg.material = m_DesaturateMaterial;
        }
        // The lock overlay is optional on the prefab, so it is null-checked.
        if (m_LockedContainer != null)
        {
            m_LockedContainer.SetActive( !m_SkillUnlocked );
        }
    }

    #region Event Handling

    private void OnButtonClicked()
    {
        GSTooltip tooltip = new GSTooltip()
        {
            localizedHeaderText = m_Skill.localizedDisplayName.ToUpper(),
            localizedInfoText = GetTooltipInfoText(),
            image = m_Skill.img
        };
        Tooltip.Get().OpenTooltip( tooltip );
    }

    #endregion // Event Handling

    #region Private Functions

    private string GetTooltipInfoText()
    {
        // Skill description.
        string description = m_Skill.localizedDescription;
        
        // Skill footer text.
        string skillNameColorHex = ColorUtility.ToHtmlStringRGBA( ColorConstants.skillNameYellow ); 
        string footerText = string.Empty;
        // A cooldown of zero or less adds no footer. The leading newline puts the cooldown line
        // under the description.
        if (m_Skill.cooldown > 0)
        {
            footerText = "\n" + string.Format( ScriptLocalization.TXT_SCRIPTS_Skills_CooldownTurns, m_Skill.cooldown );
        }
        
        // Build the tooltip text.
        string tooltipText = "{0}<color=#{1}>{2}</color>";
        // Only the footer sits inside the colour tag, so the description keeps the default colour.
        // With no cooldown the tag wraps an empty string.
        return string.Format( tooltipText, description, skillNameColorHex, footerText );
    }

    #endregion // Private Functions
}
