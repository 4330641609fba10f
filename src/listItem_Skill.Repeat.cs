using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DB;
using I2.Loc;

public partial class listItem_Skill : MonoBehaviour
{
    public bool IsAvailable {
        get {
            return m_IsAvailable;
        }
    }
    #region public methods
    public void SetHighlightState(bool state)
    {
        m_Highlight.SetActive(state);
    }

    /// <summary>
    /// Checks both coins and gems, unlike the display, which only checks gems.
    /// </summary>
    public bool TutorialCanAffordUpgrade()
    {
        return CanAffordUpgrade();
    }

    //SETUP
    public void Setup(Character character, Skill skill)
    {
        m_Character = character;             //this is the character the Skill is being shown on
        m_Skill = skill;                  //this Skill is the basic Skill from which we build (passing a null will clear the listItem)

        if (m_Skill == null)
        {
            this.gameObject.SetActive(false);
            return;
        }
        else
        {
            this.gameObject.SetActive(true);
        }

        // A skill is unlocked once the character's awakened level reaches the skill's awaken
        // level, e.g. awakened level 2 unlocks a skill with awakenLevel 2.
        m_SkillUnlocked = m_Character.awakenedLevel >= (int)m_Skill.awakenLevel;   

        // FindAwakenedSkill must run before FindRequiredSkill, which returns early when
        // m_AwakenedSkill is null.
        FindAwakenedSkill();
        m_SkillMaxed = (m_AwakenedSkill == null);        //if we couldn't find an awakened Skill it because we're already awakened to our max, so set up the maxed out display
        FindRequiredSkill();

        //set up the strings
        m_NameText.text = m_Skill.localizedDisplayName.ToUpper();
        // m_SkillLevel counts the entries already reached, so "2/4" means two of four levels are
        // owned, and the counts match when maxed.
        m_LevelText.text = string.Format("{0}/{1}", m_SkillLevel, m_SkillLevelCount);      //skill levels are on a 0 based index
        m_SkillIcon.SetSprite(m_Skill.img);

        //Everything should start with a null material
        m_GemIcon.myImg.material = null;
    //Setup the visual appearance
    SetSkillMaxed(m_SkillMaxed);                      //have to check this first. If not maxed we'll handle the display of the mask in CheckSkillUnlocked()
    SetSkillUnlocked(m_SkillUnlocked);

        // Relies on SetSkillMaxed and SetSkillUnlocked having run first, since SetUpgradeAvailable
        // reads the gem requirement they fill in. The && stops m_AwakenedSkill being read when it
        // is null (maxed).
        SetUpgradeAvailable( (!m_SkillMaxed) && ((int)m_AwakenedSkill.awakenLevel == (m_Character.awakenedLevel + 1)) );
    }

    protected void UpdateGemProgress()
    {
        if (m_GemItemRequirement != null)
        {
            m_GemProgress.SetActive(true);
            Color affinityColor = ColorConstants.GetAffinityColorForGems((ClassDB.Affinity)m_GemItemRequirement.property);
            //set mask value
            int numOwned =
                (!BlitzHelper.currentUser.items.ContainsKey(m_GemItemRequirement.ID)) ? 0 : BlitzHelper.currentUser.items[m_GemItemRequirement.ID];
            m_GemProgressText.text =
                string.Format("{0}/{1}", numOwned, m_GemQuantityRequirement);
            // If the gem requirement is 0, this divides float by float and gives NaN or Infinity
            // instead of throwing.
            m_GemProgressMask.fillAmount = (float)numOwned / (float)m_GemQuantityRequirement;
            m_GemIcon.SetSprite(m_GemItemRequirement.img);
            UITintable.SetBaseColor(m_GemIcon.myImg, Color.white);
        }
    }
    #endregion

    #region protected methods
    // Sets the unlocked/locked display for this skill. If locked, it desaturates the skill icon. If unlocked, it shows the skill icon normally and hides the lock icon
    protected virtual void SetSkillUnlocked(bool unlocked)
    {
        if (unlocked)
        {
            m_SkillIcon.myImg.material = null;
            if (m_LockIcon != null)
            {
                m_LockIcon.gameObject.SetActive(false);
            }
        }
        else
        {
            m_SkillIcon.myImg.material = m_DesaturateMaterial;         //we have to do this differently because skillIcon is on two different objects (the one with the ring and the one without)
        }
    }

    // Setup the appearance of the upgrade element (the green UI element) for when Upgrades are available. Otherwise, hide that section. 
    // Also setup the Upgrade requirements (gems, coins, etc)
    protected virtual void SetUpgradeAvailable(bool available)
    {
        // Stored so IsAvailable reports the last state that was applied.
        m_IsAvailable = available;
        m_GemProgress.SetActive(m_IsAvailable);
        m_UnlockIcon.SetActive(false);

        //if we're awaken-maxed set up a "MAXED" display  
        if (m_SkillLevel == m_SkillLevelCount)
        {
            m_UpgradeLabel.SetActive(false);
            m_UnlockLabel.SetActive(false);
            m_UpArrow.SetActive(false);
            m_GemProgressBar.gameObject.SetActive(false);   //the cost displays don't show if we are maxed
            LocUtil.AssignText(m_LevelText, string.Format("{0}/{1}", m_SkillLevel, m_SkillLevelCount));
            LocUtil.AssignText(m_LevelLabel, ScriptLocalization.TXT_UI_Generic_Level);
        }
        // if there's an upgrade available next awaken level
        else if ((m_GemItemRequirement != null) && (m_IsAvailable))
        {
            m_GemProgressBar.gameObject.SetActive(true);
            m_UnlockLabel.SetActive(false);
            LocUtil.AssignText(m_LevelText, string.Format("{0}/{1}", m_SkillLevel, m_SkillLevelCount));
            LocUtil.AssignText(m_LevelLabel, ScriptLocalization.TXT_UI_Generic_Level);

            Color affinityColor = ColorConstants.GetAffinityColorForGems((ClassDB.Affinity)m_GemItemRequirement.property);
            UITintable.SetBaseColor(m_GemProgressBar, affinityColor);

            //if we can afford the upgrade show that display (green) otherwise show nothing
            if (CanAffordGems())
            {
                // Level 0 means the skill is not owned yet, so the green element reads "unlock" in
                // place of a level.
                if (m_SkillLevel > 0) { m_UpgradeLabel.SetActive(true); m_UpArrow.SetActive(true); } //upgrade VS unlock
                else
                {
                    m_UnlockIcon.SetActive(true);
                    m_UpArrow.SetActive(false);
                    m_UpgradeLabel.SetActive(true);
                    LocUtil.AssignText(m_LevelLabel, ScriptLocalization.TXT_SCRIPTS_Rewards_Unlock);
                    LocUtil.AssignText(m_LevelText, Core.Str.EMPTY);
                }
            }
            else
            {
                m_UpgradeLabel.SetActive(false);
                m_UpArrow.SetActive(false);
            }
        }
        // if there's not an upgrade next awaken level
        else
        {
            // Locked Display
            if (m_SkillLevel > 0)
            {
                LocUtil.AssignText(m_LevelText, string.Format("{0}/{1}", m_SkillLevel, m_SkillLevelCount));
                LocUtil.AssignText(m_LevelLabel, ScriptLocalization.TXT_UI_Generic_Level);
                m_UpgradeLabel.SetActive(false);
                m_UnlockLabel.SetActive(false);
            }
            else
            {
                LocUtil.AssignText(m_LevelLabel, ScriptLocalization.TXT_SCRIPTS_HeroCollection_SkillLocked);
                LocUtil.AssignText(m_LevelText, Core.Str.EMPTY);
                m_UpgradeLabel.SetActive(true);
                m_UnlockLabel.SetActive(true);
            }

            m_UpArrow.SetActive(false);
        }
    }

    // method to check whether the player can afford the coin requirements for the next awaken level
    protected bool CanAffordCoins()
    {
        return BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, m_CoinQuantityRequirement, false);
    }

    // method to check whether the the player can afford the gem requirements for the next awaken level
    protected bool CanAffordGems()
    {
        if (m_GemItemRequirement == null)
        {
            return false;
        }
        else
        {
            // The key is checked first because indexing a missing dictionary key throws.
            return BlitzHelper.currentUser.items.ContainsKey(m_GemItemRequirement.ID) == true && BlitzHelper.currentUser.items[m_GemItemRequirement.ID] >= m_GemQuantityRequirement;
        }
    }

    protected bool CanAffordUpgrade()
    {
        return ((CanAffordCoins()) && (CanAffordGems()));
    }
    #endregion

    #region private methods
    //FindAwakenedSkill looks through all the possible awakened skills and finds the next one that the character needs for the passed in basicSkill
    //If there are no greater awakenlevels left, m_AwakenedSkill stays null
    private void FindAwakenedSkill()
    {
        m_AwakenedSkill = null;
        m_SkillLevel = 0;
        // Assumes visibleRawSkills has an entry for this skill ID; a missing key throws here.
        m_SkillLevelCount = m_Character.visibleRawSkills[m_Skill.skillID].Count;

        if (!m_SkillUnlocked)
        {
            //If not available, this Skill is the one we're looking at
            m_AwakenedSkill = m_Skill;
        }
        else
        {
            for (int i = 0; i < m_SkillLevelCount; i++)
            {
                //if the awaken level is higher than our current level
                if ((int)m_Character.visibleRawSkills[m_Skill.skillID][i].awakenLevel > m_Character.awakenedLevel)
                {
                    //if we found an awakenSkill earlier but this is a lower awaken level
                    if ((m_AwakenedSkill == null)
                        || ((int)m_Character.visibleRawSkills[m_Skill.skillID][i].awakenLevel < (int)m_AwakenedSkill.awakenLevel))
                    {
                       
                          m_AwakenedSkill = Skill.FromStaticSkill(m_Character.visibleRawSkills[m_Skill.skillID][i], m_Character);
                      
                    }
                }
                else
                {
                    m_SkillLevel++;
                }
            }
        }
    }
    private void FindRequiredSkill()
    {
        m_RequiredSkill = null;
        m_RequiredSkillLevel = -1;
        m_RequiredSkillLevelCount = -1;

        //if we're awaken maxed just return
        if (m_AwakenedSkill == null)
        {
            return;
        }

        //find the earlier version of the skill
        foreach (List<GSSkill> visibleSkill in m_Character.visibleRawSkills.Values)
        {
            m_RequiredSkillLevelCount = visibleSkill.Count;
            // Starts at the count and subtracts entries above the previous awaken level. For
            // example, with awaken levels 0, 1, 2 and 3 and a target of 2, two entries remain.
            m_RequiredSkillLevel = m_RequiredSkillLevelCount;

            //note--at first the skill levelCount and skillLevel start at the same spot because we're reversing the order on the client side so they start at the end and count down
            for (int i = 0; i < m_RequiredSkillLevelCount; i++)
            {
                if ((int)visibleSkill[i].awakenLevel > ((int)m_AwakenedSkill.awakenLevel - 1))   //if we're higher in awakenLevel than the current skill is minus one (so, if we're awakenLevel two and we are at a skill that's only for awakenLevel 2 or higher)
                {
                    m_RequiredSkillLevel--; //we don't count this as one of our required skills 
                }

                if ((int)visibleSkill[i].awakenLevel == ((int)m_AwakenedSkill.awakenLevel - 1))      //if the skill here is the awakenLevel we are right now off we find out the required values
                {
                    m_RequiredSkill = Skill.FromStaticSkill(visibleSkill[i], m_Character);
                }

            }

            //if we found it break out of the loop over the skills
            if (m_RequiredSkill != null)
            {
                break;
            }
        }

        if (m_RequiredSkill == null)
        {
            // Only logged; m_RequiredSkill stays null with the level values from the last group
            // scanned.
            Debug.LogError("listItem_Skill.FindRequiredSkill: Cannot find a skill at awakening level " + ((int)m_AwakenedSkill.awakenLevel - 1) + " on character " + m_Character.id + ".");
        }
    }

    //Setup display for a maxed out Skill
    private void SetSkillMaxed(bool maxed)
    {
        if (maxed)
        {
            m_GemProgress.SetActive(false);
        }
        else
        {
            SetupAwakenRequirements(); 
            UpdateGemProgress();    
        }
    }

    // Finds the requirements for this skill upgrade from the data layer.
    private void SetupAwakenRequirements()
    {
        // The cost depends only on the character's awaken state, not on which skill this is.
        m_NextSkillUpgrade = GSSkillUpgrade.GetNextSkillUpgrade(m_Character);
        if (m_NextSkillUpgrade == null)
        {
            Debug.LogError("listItem_Skill.SetupAwakenRequirements: Could not find the next skill upgrade for character with id \"" + m_Character.id + "\" at " +
                "awaken level " + m_Character.awakenedLevel + ".");
            m_NextSkillUpgrade = null;
            m_CoinQuantityRequirement = 0;
            m_GemQuantityRequirement = 0;
            m_GemItemRequirement = null;
        }
        else
        {
            m_CoinQuantityRequirement = m_NextSkillUpgrade.coins;
            m_GemQuantityRequirement = m_NextSkillUpgrade.quantity;
            m_GemItemRequirement = DB.ItemDB.GetItem(m_NextSkillUpgrade.gemItemID);
            if (m_GemItemRequirement == null)
            {
                Debug.LogError("listItem_Skill.SetupAwakenRequirements: Could not find gem requirement item with id " + m_NextSkillUpgrade.gemItemID + " " +
                    "for skill upgrade with id \"" + m_NextSkillUpgrade.id + "\".");
                // A missing gem item resets all requirements, so the display treats the upgrade as
                // having no gem cost rather than a half-set one.
                m_NextSkillUpgrade = null;
                m_CoinQuantityRequirement = 0;
                m_GemQuantityRequirement = 0;
                m_GemItemRequirement = null;
            }
        }
    }
    #endregion
}
