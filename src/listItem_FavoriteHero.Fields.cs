using UnityEngine;
using UnityEngine.UI;

// One favourite hero: the hero, its portrait and power, and its button.
public partial class listItem_FavoriteHero
{
	private Character m_Character;
	private Button m_Button;

	public SimpleCharacterPortrait m_CharacterPortrait;
	public Text m_PowerText;
}
