using UnityEngine;
using UnityEngine.UI;

// One reward on the VIP progress bar: its image, checkmark and effect, the panel above the bar with
// its text, item image or hero token, and the tooltip's offset.
public partial class VipRewardWidget
{
	public Button m_Button;
	public SpriteSwapper m_RewardImage;
	public GameObject m_Checkmark;
	public GameObject m_RewardFX;
	public GameObject m_AboveBarContainer;
	public Text m_AboveBarText;
	public SpriteSwapper m_AboveBarItemImage;
	public GameObject m_AboveBarTokenContainer;
	public SimpleCharacterPortrait m_AboveBarCharacterPortrait;
	public SpriteSwapper m_AboveBarTokenImage;
	public float m_RewardToolipOffsetY;
}
