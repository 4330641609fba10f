// The kinds of button press that PlayButtonSound gives a sound to.
public partial class AudioManager
{
	public enum ButtonType
	{
		GENERIC,
		BACK,
		CONFIRM_DIALOGUE,
		START_BATTLE,
		SELECT_SKILL,
		SELECT_GENERIC,
		SELECT_MISSION,
		SELECT_HERO,
		SELECT_PET,
		SELECT_ENEMY,
		TABSWITCH,
		TOGGLE,
		NOTIFICATION,
		NO_SOUND
	}
}
