using UnityEngine.UI;

// The unit's name text, its id and the scroller it belongs to.
public partial class UnitListItem
{
	public Text unitName;
	private int id;
	private UnitListScroller uls;
}
