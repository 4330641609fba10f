/*
 * Shows a favorite hero's portrait and rounded power, and opens the hero info menu for that
 * character when the row's required Button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public partial class listItem_FavoriteHero : MonoBehaviour 
{
	void Awake()
	{
		m_Button = GetComponent<Button>();
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public void Setup(Character character)
	{
		m_Character = character;

		// Update character card.
		m_CharacterPortrait.InitializeStaticCharacter(m_Character);

		// Update power text.
		m_PowerText.text = GameUtil.FormatNumber( Mathf.RoundToInt(m_Character.displayPower) );
	}

	private void OnButtonClicked()
	{
		VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_HeroInfo, delegate(Menu_HeroInfo menu) {
			menu.Setup(m_Character, false);
		});
	}
}
