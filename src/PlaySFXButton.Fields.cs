using Core.UI;
using UnityEngine.UI;

// The sound the button plays and the button components it hooks.
public partial class PlaySFXButton
{
	public AudioManager.ButtonType buttonType;

	private Button m_Button;
	private ButtonBehaviour m_ButtonBehaviour;
}
