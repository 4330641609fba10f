using UnityEngine;
using UnityEngine.UI;

// A borrowable unit row's scene references: its owner (avatar, name, guild), the unit with its pet
// and power, and the borrow and reset buttons.
public partial class listItem_BorrowUnit
{
	public Transform m_AvatarContainer;
	public Button m_UserNameButton;
	public Text m_UserNameText;
	public Button m_GuildButton;
	public Text m_GuildNameText;
	public SpriteSwapper m_GuildFlagImage;
	public Button m_CharacterButton;
	public SimpleCharacterPortrait m_CharacterPortrait;
	public Text m_PowerText;
	public GameObject m_PetContainer;
	public SpriteSwapper m_PetImage;
	public GameObject m_BorrowButtonContainer;
	public Button m_BorrowButton;
	public GameObject m_ResetButtonContainer;
	public Button m_ResetButton;
	public Text m_ResetCostText;
	public Text m_ResetTimerText;
	public GameObject[] m_DesaturateTargets;
}
