/*
 * Shows one character that a summon can yield, with a rank icon row, VIP tooltip and tint, and a
 * locked state that depends on ownership. Setup fills it by class ID. SetOwningCondition can lock
 * it, and once it is locked, SetVip does nothing. Clicking builds a Character from the class data
 * and opens the hero info menu.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_PossibleSummon : MonoBehaviour
{
	public bool Locked
	{
		get
		{
			return m_Locked;
		}
	}

	private void Awake()
	{
		m_Button = GetComponent<UnityEngine.UI.Button>();
		if (m_Button != null)
		{
			m_Button.onClick.AddListener(OnButtonClicked);
		}
	}

	public void Setup(int classID)
	{
		m_ClassID = classID;

		GSCharacter character = GSCharacter.ByClassID(classID);

		imgAvatar.InitializeStaticCharacter(character);

		int charRank = (int)character.rarity;
		// Only the first rarity-many icons stay active. With rarity 3 and 5 icons, indices 0 to 2
		// show.
		for (int i = 0; i < m_RankIconImages.Length; i++)
		{
			m_RankIconImages[i].gameObject.SetActive(i < charRank);

			if (i < charRank)
			{
				m_RankIconImages[i].color = m_ActualRankColor;
			}
			else
			{
				m_RankIconImages[i].color = m_MaxRankColor;
			}
		}

		// Marks the owning condition as unset until SetOwningCondition is called.
		m_OwningCondition = -1;
	}

	public void SetVip(bool state, bool locked, int tier = 0)
	{
		// An item locked through SetOwningCondition keeps its look, so calling order matters.
		if (m_Locked)
			return;

		string title = LocUtil.Localize((!locked) ? "Data_GSTooltip_headerText_VipKeyActiveBenefit" : "Data_GSTooltip_headerText_VipKeyLockedBenefit");
		// The unlocked tooltip shows the player's current VIP tier. The locked tooltip shows the
		// tier passed in.
		string desc = LocUtil.Localize((!locked) ? "Data_GSTooltip_infoText_VipKeyActiveBenefit" : "Data_GSTooltip_infoText_VipKeyLockedBenefit", (!locked) ? Singleton<VipManager>.Instance.GetCurrentTierLevel() : tier);
		m_TT.SetCustomTooltip(title, desc);
        m_VipIcon.gameObject.SetActive(state);

        m_VipIcon.color = (!locked) ? Color.white : m_VipLocked;
		imgAvatar.m_CharacterImage.myImg.color = (!locked) ? Color.white : m_VipLocked;
		imgAvatar.m_RarityImage.myImg.color = (!locked) ? Color.white : m_VipLocked;
        m_VipLockedState = locked;
		m_vipUnlockTier = tier;
    }
    
	private void OnButtonClicked()
	{
		GSCharacter gsChar = GSCharacter.ByClassID(m_ClassID);
		Character summonChar = Character.FromCharacter(gsChar, 0, 0);
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate(Menu_HeroInfo menu)
		{
			menu.Setup(summonChar);
		});
	}

	public void SetOwningCondition(int condition)
	{
		// Owners are never locked. For other players, condition 1 locks and desaturates the
		// avatar, 0 unlocks it, and any other value is only stored.
		if (!BlitzHelper.currentUser.UserHasUnitWithClassID(m_ClassID))
		{
			if (condition == 1)
			{
				if (m_LockedLabel != null)
				{
					m_LockedLabel.SetActive(true);
					// m_Locked becomes true only when a locked label is assigned, though the
					// avatar is desaturated either way.
					m_Locked = true;
				}
				UIDesaturater.SetDesaturated(imgAvatar.gameObject, true);
			}
			else if (condition == 0)
			{
				m_Locked = false;
				if (m_LockedLabel != null)
				{
					m_LockedLabel.SetActive(false);
				}
				UIDesaturater.SetDesaturated(imgAvatar.gameObject, false);
			}
			this.m_OwningCondition = condition;
		}
		else
		{
			m_Locked = false;
			this.m_OwningCondition = condition;
		}
	}
}
