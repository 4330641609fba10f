/*
 * Shows one hero in a player profile with a portrait and rounded power, and opens the hero info
 * menu for that hero when its button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public partial class listItem_PlayerProfileCharacter : MonoBehaviour
{
	private void Awake()
	{
		m_Button = GetComponent<UnityEngine.UI.Button>();
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public void Setup(Character character)
	{
		m_Character = character;
		m_CharacterPortrait.InitializeStaticCharacter(m_Character);
		m_PowerText.text = GameUtil.FormatNumber(Mathf.RoundToInt(m_Character.displayPower));
	}

	private void OnButtonClicked()
	{
		// The callback runs once the hero info menu is open and passes in the character stored by
		// Setup.
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate(Menu_HeroInfo menu)
		{
			menu.Setup(m_Character);
		});
	}
}
