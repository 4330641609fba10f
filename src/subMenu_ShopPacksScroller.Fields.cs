using UnityEngine;
using UnityEngine.UI;

// The scroller of special packs in the shop: the pack panels and their store items, the dots of
// the selection, and the slide between panels by button or swipe.
public partial class subMenu_ShopPacksScroller
{
	private int itemCount;
	private int selectedIndex;
	private bool isSliding;
	private bool isSwiping;

	public int[] defaultStoreObjIds = new int[0];
	public listItem_Shop[] shopItemPanels = new listItem_Shop[0];
	public Image[] selectionDots = new Image[0];
	public float panelSlideEndPosX;
	public float yAxisCentering;
	public float slideTime;
}
