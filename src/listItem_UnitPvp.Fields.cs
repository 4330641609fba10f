using UnityEngine;
using UnityEngine.UI;

// A PvP hero tile's scene references and state: the portrait, level, power, pet and health, and the
// values it shows in place of the hero's own (awakened level, power, pet).
public partial class listItem_UnitPvp
{
	public SimpleCharacterPortrait m_CharacterPortrait;
	public Text levelText;
	public Text powerText;
	public SpriteSwapper petImage;
	public GameObject healthBar;
	public Image progressBar;

	private Button m_Button;
	private Character m_Character;
	private Pet m_Pet;
	private int m_AwakenedLevel;
	private int m_OverridePower;
}
