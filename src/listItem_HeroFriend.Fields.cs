using UnityEngine.UI;

// A hero friendship row's scene references and state: the hero, the friendship level and its
// progress.
public partial class listItem_HeroFriend
{
	public SimpleCharacterPortrait m_CharacterPortrait;
	public Text m_TxtFriendLvl;
	public ProgressBarBehaviour m_ExpBar;
	public Button m_Button;

	private GSCharacter m_StaticCharacter;
	private int m_Level;
}
