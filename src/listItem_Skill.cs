/*
 * Displays one skill of a character in a skill list, with its level, lock state and the gem cost
 * of the character's next awakening. Setup counts how many variants of the skill the character has
 * reached. It finds the next variant above the current awakening level and the skill one awakening
 * level below that, then loads the next upgrade's coin and gem requirements. From these it decides
 * whether the skill is maxed, locked or upgradeable, and shows the matching labels, arrows,
 * desaturation and gem progress. Subclasses can override the unlocked and upgrade-available
 * presentation.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class listItem_Skill : MonoBehaviour {

	public Material m_DesaturateMaterial;
	public Material m_OverlayMaterial = null;
	public Button m_Button;
	public Text m_NameText;
	public Text m_LevelLabel;
	public Text m_LevelText;
	public Text m_GemProgressText;
	public Image m_GemProgressMask;
	public Image m_GemProgressBar = null;
	public Image m_LockIcon;
	public Image m_ButtonImage;
	public SpriteSwapper m_GemIcon = null;
	public SpriteSwapper m_SkillIcon;
	public GameObject m_GemProgress = null;
	public GameObject m_UpgradeIcon = null;
	public GameObject m_UnlockLabel = null;
	public GameObject m_UpgradeLabel = null;
	public GameObject m_UpArrow = null;
	public GameObject m_UnlockIcon = null;
	[SerializeField] private GameObject m_Highlight = null;

	[System.NonSerialized]
	public Skill m_Skill;
	[System.NonSerialized]
	public Character m_Character;
	protected Skill m_AwakenedSkill;
	protected Skill m_RequiredSkill;
	protected GSSkillUpgrade m_NextSkillUpgrade;
	protected int m_CoinQuantityRequirement;
	protected int m_GemQuantityRequirement;
	/// <summary>
	/// Number of variants already reached and total number of variants, shown as "level/count".
	/// Both are -1 until Setup runs.
	/// </summary>
	protected int m_SkillLevel = -1;
	protected int m_SkillLevelCount = -1;
	/// <summary>
	/// Level and count taken from the skill list in which FindRequiredSkill found the prerequisite.
	/// </summary>
	protected int m_RequiredSkillLevel = -1;
	protected int m_RequiredSkillLevelCount = -1;
	protected GSItem m_GemItemRequirement;
	protected bool m_SkillMaxed = false;
	protected bool m_SkillUnlocked = false;
	protected bool m_IsAvailable = false;

	public bool IsAvailable {
		get {
			return m_IsAvailable;
		}
	}

	public void SetHighlightState(bool state) {
		m_Highlight.SetActive(state);
	}
	public bool TutorialCanAffordUpgrade()
	{
		return CanAffordUpgrade ();
	}

	public void Setup(Character character, Skill skill)
	{
		m_Character = character;
		m_Skill = skill;

		if( m_Skill == null )
		{
			gameObject.SetActive( false );
			return;
		}
		else
			gameObject.SetActive( true );

		// A skill is unlocked once the character's awakening level reaches the skill's own awaken
		// level.
		m_SkillUnlocked = ( m_Character.awakenedLevel >= m_Skill.awakenLevel );
		FindAwakenedSkill();
		// No variant above the current awakening level means the skill is maxed.
		m_SkillMaxed = ( m_AwakenedSkill == null );
		FindRequiredSkill();
		m_NameText.text = m_Skill.localizedDisplayName.ToUpper();
		m_LevelText.text = string.Format("{0}/{1}", m_SkillLevel, m_SkillLevelCount);
		m_SkillIcon.SetSprite( m_Skill.img );
		m_GemIcon.myImg.material = null;

		// Order matters: SetSkillMaxed loads the gem requirement that SetUpgradeAvailable reads.
		// An upgrade is available only when the next variant unlocks at exactly the next awakening
		// level, for example awakened level 2 with the next variant at 3.
		SetSkillMaxed( m_SkillMaxed );
		SetSkillUnlocked( m_SkillUnlocked );
		SetUpgradeAvailable((!m_SkillMaxed)
                            && (m_AwakenedSkill.awakenLevel == m_Character.awakenedLevel + 1));
	}

	protected void UpdateGemProgress()
	{
		if( m_GemItemRequirement != null )
		{
			m_GemProgress.SetActive( true );
			Color useColor = ColorConstants.GetAffinityColorForGems( (DB.ClassDB.Affinity) m_GemItemRequirement.property );
			// A missing inventory entry counts as zero gems. With 3 of 10 gems the text reads 3/10
			// and the mask fills to 0.3.
			int currentGems = ( BlitzHelper.currentUser.items.ContainsKey( m_GemItemRequirement.ID ) ) ? BlitzHelper.currentUser.items[m_GemItemRequirement.ID] : 0;
			m_GemProgressText.text = string.Format( "{0}/{1}", currentGems, m_GemQuantityRequirement );
			m_GemProgressMask.fillAmount = (float)currentGems/(float)m_GemQuantityRequirement;
			m_GemIcon.SetSprite( m_GemItemRequirement.img );
			m_GemIcon.myImg.SetBaseColor( Color.white );
		}
	}

	protected virtual void SetSkillUnlocked( bool unlocked )
	{
		if( unlocked )
		{
			m_SkillIcon.myImg.material = null;
			if(m_LockIcon != null) {
				m_LockIcon.gameObject.SetActive( false );
			}
		}
		else
		{
			// Locked skills draw their icon desaturated; the lock icon is not turned on here.
			m_SkillIcon.myImg.material = m_DesaturateMaterial;
		}
	}

	protected virtual void SetUpgradeAvailable( bool available )
	{
		m_IsAvailable = available;

		m_GemProgress.SetActive( m_IsAvailable );
		m_UnlockIcon.SetActive (false);

		// Three cases. When every variant is reached, plain level text is shown with no arrows or
		// bar. When an upgrade is available and the gem item is known, the bar takes the gem's
		// affinity colour, and enough gems show upgrade arrows at level above 0 or an unlock icon
		// at level 0. Otherwise the level text or a locked label is shown.
		if (m_SkillLevel == m_SkillLevelCount)
		{
			m_UpgradeLabel.SetActive (false);
			m_UnlockLabel.SetActive (false);
			m_UpArrow.SetActive (false);
			m_GemProgressBar.gameObject.SetActive (false);
			LocUtil.AssignText (m_LevelText, string.Format ("{0}/{1}", m_SkillLevel, m_SkillLevelCount));
			LocUtil.AssignText (m_LevelLabel, I2.Loc.ScriptLocalization.TXT_UI_Generic_Level);
		}
		else
		if( m_GemItemRequirement != null && m_IsAvailable )
		{
			// Unlock label and level text
			m_GemProgressBar.gameObject.SetActive (true);
			m_UnlockLabel.SetActive (false);
			LocUtil.AssignText (m_LevelText, string.Format ("{0}/{1}", m_SkillLevel, m_SkillLevelCount ));
			LocUtil.AssignText (m_LevelLabel, I2.Loc.ScriptLocalization.TXT_UI_Generic_Level);

			Color barColor = ColorConstants.GetAffinityColorForGems ((DB.ClassDB.Affinity)m_GemItemRequirement.property);
			m_GemProgressBar.SetBaseColor (barColor);

			if (CanAffordGems ()) {
				if (m_SkillLevel > 0)
				{
					// Upgrade label and level arrows
					m_UpgradeLabel.SetActive (true);
					m_UpArrow.SetActive (true);
				}
				else
				{
					// Unlock icon
					m_UnlockIcon.SetActive (true);
					m_UpArrow.SetActive (false);
					// Upgrade label
					m_UpgradeLabel.SetActive (true);
					LocUtil.AssignText (m_LevelLabel, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Rewards_Unlock);
					LocUtil.AssignText (m_LevelText, Core.Str.EMPTY);
				}
			} else {
				// Hide level arrows
				m_UpgradeLabel.SetActive (false);
				m_UpArrow.SetActive (false);
			}
		}
		else
		{
			if (m_SkillLevel > 0)
			{
				// Just update text
				LocUtil.AssignText (m_LevelText, string.Format ("{0}/{1}", m_SkillLevel, m_SkillLevelCount));
				LocUtil.AssignText (m_LevelLabel, I2.Loc.ScriptLocalization.TXT_UI_Generic_Level);

				// Hide unlock
				m_UpgradeLabel.SetActive (false);
				m_UnlockLabel.SetActive (false);
			}
			else
			{
				// Text locked
				LocUtil.AssignText (m_LevelLabel, I2.Loc.ScriptLocalization.TXT_SCRIPTS_HeroCollection_SkillLocked);
				LocUtil.AssignText (m_LevelText, Core.Str.EMPTY);
				// Show unlock
				m_UpgradeLabel.SetActive( true );
				m_UnlockLabel.SetActive(true);
			}
			// Hide level arrows
			m_UpArrow.SetActive( false );
		}
	}

	protected bool CanAffordCoins()
	{
		return BlitzHelper.currentUser.UserHasResources( LocalUser.UserResoureType.coins, m_CoinQuantityRequirement );
	}

	protected bool CanAffordGems()
	{
		if(m_GemItemRequirement == null) {
			return false;
		}
		// False when no gem item is known or when the player holds fewer gems than required.
		return ( BlitzHelper.currentUser.items.ContainsKey( m_GemItemRequirement.ID ) && BlitzHelper.currentUser.items[m_GemItemRequirement.ID] >= m_GemQuantityRequirement );
	}

	protected bool CanAffordUpgrade()
	{
		return ( CanAffordCoins() && CanAffordGems() );
	}

	private void FindAwakenedSkill()
	{
		m_AwakenedSkill = null;
		m_SkillLevel = 0;
		// Assumes the character's visible skill lists contain this skill's ID; the count is the
		// number of variants.
		m_SkillLevelCount = m_Character.visibleRawSkills[m_Skill.skillID].Count;

		// A locked skill is its own next target, and its level stays 0.
		if( !m_SkillUnlocked )
		{
			m_AwakenedSkill = m_Skill;
			return;
		}

		// Variants at or below the awakening level raise the level. Among those above it, the
		// lowest becomes m_AwakenedSkill. Variants at 1, 3 and 5 with awakened level 3 give level
		// 2 and the variant at 5.
		for( int i = 0; i < m_SkillLevelCount; i++ )
		{
			// If this is a skill varaient that has not yet been awakened
			if( m_Character.visibleRawSkills[m_Skill.skillID][i].awakenLevel > m_Character.awakenedLevel )
			{
				// Update closest current skill to awakened level
				if( m_AwakenedSkill == null || m_Character.visibleRawSkills[m_Skill.skillID][i].awakenLevel < m_AwakenedSkill.awakenLevel)
				{
					m_AwakenedSkill = Skill.FromStaticSkill( m_Character.visibleRawSkills[m_Skill.skillID][i], m_Character );
				}
			}
			else
			{
				m_SkillLevel++;
			}
		}
	}

	private void FindRequiredSkill()
	{
		m_RequiredSkill = null;
		m_RequiredSkillLevel = -1;
		m_RequiredSkillLevelCount = -1;

		if( m_AwakenedSkill == null ) { return; }

		// Scans each skill list for a variant exactly one awakening level below the target,
		// stopping at the first list that has one. The level counts that list's variants at or
		// below it. For a target of 4 and a list at 1, 3 and 5, the result is level 2 with the
		// variant at 3.
		foreach( System.Collections.Generic.List<GSSkill> skillList in m_Character.visibleRawSkills.Values )
		{
			m_RequiredSkillLevelCount = skillList.Count;
			m_RequiredSkillLevel = m_RequiredSkillLevelCount;
			for( int i = 0; i < m_RequiredSkillLevelCount; i++ )
			{
				if( skillList[i].awakenLevel > ( m_AwakenedSkill.awakenLevel - 1 ) )
				{
					m_RequiredSkillLevel--;
				}

				if( skillList[i].awakenLevel == ( m_AwakenedSkill.awakenLevel - 1 ) )
				{
					m_RequiredSkill = Skill.FromStaticSkill( skillList[i], m_Character );
				}
			}

			if( m_RequiredSkill != null ) { break; }
		}

		if( m_RequiredSkill == null )
		{
			Debug.LogError( "listItem_Skill.FindRequiredSkill: Cannot find a skill at awakening level " + ( m_AwakenedSkill.awakenLevel - 1 ) + " on character " + m_Character.id + "." );
		}

	}

	private void SetSkillMaxed( bool maxed )
	{
		if( maxed )
		{
			m_GemProgress.SetActive( false );
		}
		else
		{
			SetupAwakenRequirements();
			UpdateGemProgress();
		}
	}

	private void SetupAwakenRequirements()
	{
		// Requirements come from the character's next upgrade record, not from this skill. If the
		// record or its gem item is missing, the amounts are zeroed and the gem item cleared,
		// which sends SetUpgradeAvailable to its plain-text case.
		m_NextSkillUpgrade = GSSkillUpgrade.GetNextSkillUpgrade( m_Character );

		if( m_NextSkillUpgrade == null )
		{
			Debug.LogError( "listItem_Skill.SetupAwakenRequirements: Could not find the next skill upgrade for character with id \"" + m_Character.id + "\" at awaken level " + m_Character.awakenedLevel + "." );
			m_NextSkillUpgrade = null;
			m_CoinQuantityRequirement = 0; // set
			m_GemQuantityRequirement = 0; // set
			m_GemItemRequirement = null; // set
			return;
		}

		m_CoinQuantityRequirement = m_NextSkillUpgrade.coins;
		m_GemQuantityRequirement = m_NextSkillUpgrade.quantity;
		m_GemItemRequirement = DB.ItemDB.GetItem( m_NextSkillUpgrade.gemItemID );

		if( m_GemItemRequirement == null )
		{
			Debug.LogError( "listItem_Skill.SetupAwakenRequirements: Could not find gem requirement item with id " + m_NextSkillUpgrade.gemItemID + " for skill upgrade with id \"" + m_NextSkillUpgrade.id + "\"." );
			m_NextSkillUpgrade = null;
			m_CoinQuantityRequirement = 0; // set
			m_GemQuantityRequirement = 0; // set
			m_GemItemRequirement = null; // set
			return;
		}
	}

}
