/*
 * Builds a PvP unit list row from a prefab loaded from Resources, filling its portrait, level and
 * rounded power text and wiring its Button click. Callers then pass awakened level, power and pet
 * through SetDisplayValues, which stores them in fields. The click handler later applies those
 * stored values to the character it opens in the hero info menu, so SetDisplayValues must run
 * before a click for them to show.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using CodeStage.AntiCheat.Storage;
using I2.Loc;

public partial class listItem_UnitPvp : MonoBehaviour
{

	public static listItem_UnitPvp Instantiate(Character unitInfo, float displayPower)
	{
		listItem_UnitPvp listItem = Object.Instantiate(Resources.Load<listItem_UnitPvp>(ResourcePaths.LISTITEM_UNITPVP_RESOURCES_PATH));

		GSCharacter gSCharacter = GSCharacter.ByClassID(unitInfo.classID);

		// Setup portrait
		listItem.m_Character = unitInfo;
		listItem.m_CharacterPortrait.InitializeStaticCharacter(gSCharacter);

		// Runs after InitializeStaticCharacter so the max-rank icon replaces whatever rarity
		// sprite the portrait set.
		if (listItem.m_Character.isMaxRank)
		{
			listItem.m_CharacterPortrait.m_RarityImage.SetSprite(gSCharacter.maxRarityIcon);
		}

		// Level text
		listItem.levelText.text = string.Format(ScriptLocalization.TXT_UI_Generic_Level.ToUpper() + " {0}", unitInfo.level);

		// Mathf.RoundToInt rounds halves to even, so 1234.5 displays as 1234.
		listItem.powerText.text = Mathf.RoundToInt(displayPower).ToString();

		listItem.m_Button = listItem.GetComponent<Button>();
		if(listItem.m_Button != null)
		{
			listItem.m_Button.onClick.AddListener(listItem.OnButtonClick);
		}

		return listItem;
	}

	public void SetPreferredHeight(float preferredHeight)
	{
		GetComponent<LayoutElement>().preferredHeight = preferredHeight;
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
		// The pet, awakened level and power overrides go on the Character returned here rather
		// than being set on m_Character directly.
		Character character = Character.FromCharacter(m_Character, m_Character.GetExperience(), m_Character.rank, -1, null, null, -1F, BattleInitChar.BossType.NotBoss);
	
		character.OverridePet(m_Pet);
		character.SetFakeAwakenedLevel(m_AwakenedLevel);

		character.powerOverride = m_OverridePower;

		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, 
			(Menu_HeroInfo menu) => 
			{
				menu.Setup(character, false);
			}
		);
	}

	public void SetDisplayValues(int awakenedLevel, int power, Pet pet = null)
	{
		m_AwakenedLevel = awakenedLevel;
		m_Pet = pet;
		m_OverridePower = power;

		// The pet slot's parent is only switched on here.
		if (m_Pet != null && petImage != null)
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
