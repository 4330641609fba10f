using UnityEngine;
using UnityEngine.UI;

// The out-of-resources popup of the shop: the shop it belongs to, its texts and item image, and the
// left button with the store item it would buy.
public partial class menu_ShopOOR
{
	private menu_Shop shopParent;

	public GSStoreItems leftButtonStoreItem;
	public Button buttLeft;
	public Text txtHeader;
	public Text txtDesc;
	public Text TxtButtonLHeader;
	public Text TxtButtonRHeader;
	public Text TxtButtonR;
	public SpriteSwapper itemAvatar;
}
