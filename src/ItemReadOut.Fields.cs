using UnityEngine.UI;

// The item's picture, count and tooltip button, and the item shown.
public partial class ItemReadout
{
	public SpriteSwapper m_ItemImage;
	public Text m_ItemCountText;
	public Button m_TooltipButton;

	private int m_ItemID;
}
