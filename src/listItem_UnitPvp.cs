/*
 * Fills a PvP list row for one unit and opens that unit's hero info menu when the row is clicked.
 * Setup draws the portrait, level and rounded power, and wires the click handler. SetDisplayValues
 * stores the awakened level, power and pet that the click applies to the copy it shows.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;

public partial class listItem_UnitPvp : MonoBehaviour
{
	public void Setup(Character unitInfo, float displayPower)
	{
		GSCharacter unitStaticInfo = GSCharacter.ByClassID(unitInfo.classID);
		m_Character = unitInfo;

		m_CharacterPortrait.InitializeStaticCharacter(unitStaticInfo);
		// Max-rank units replace the portrait's rarity sprite with the class's max-rarity icon.
		if (m_Character.isMaxRank)
			m_CharacterPortrait.m_RarityImage.SetSprite(unitStaticInfo.maxRarityIcon);

		levelText.text = string.Format(ScriptLocalization.TXT_UI_Generic_Level.ToUpper() + " {0}", unitInfo.level);
		// Mathf.RoundToInt rounds halves to even, so 1234.5 shows as 1234.
		powerText.text = Mathf.RoundToInt(displayPower).ToString();

		m_Button = GetComponent<Button>();
		if (m_Button != null)
			m_Button.onClick.AddListener(OnButtonClick);
	}

	public void SetPreferredHeight(float preferredHeight)
	{
		this.GetComponent<LayoutElement>().preferredHeight = preferredHeight;
	}

	public void ShowHealthbar(bool shouldShowHealthbar)
	{
        healthBar.gameObject.SetActive(shouldShowHealthbar);
	}

	public void SetHealth(float health)
	{
        progressBar.fillAmount = health;
	}

	private void OnButtonClick()
	{
		// Works on a copy so the overrides below never change the row's own m_Character.
		Character unitInfoToShow = Character.FromCharacter(m_Character, m_Character.GetExperience(), m_Character.rank);
		unitInfoToShow.OverridePet(m_Pet);
		unitInfoToShow.SetFakeAwakenedLevel(m_AwakenedLevel);
		unitInfoToShow.powerOverride = m_OverridePower;

		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate (Menu_HeroInfo menu) {
            menu.Setup(unitInfoToShow);
		});
	}

	public void SetDisplayValues(int awakenedLevel, int power, Pet pet = null)
	{
		m_AwakenedLevel = awakenedLevel;
		m_Pet = pet;
		m_OverridePower = power;

		// The pet badge is only switched on here; a later call without a pet leaves it visible.
		if(m_Pet != null && petImage != null)
        {
            petImage.transform.parent.gameObject.SetActive(true);
            petImage.SetSprite(m_Pet.image);
        }
	}

	public void PetPressed()
	{
		PetTooltip.Get().OpenTooltip(m_Pet);
	}
}
