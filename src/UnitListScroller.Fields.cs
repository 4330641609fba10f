using UnityEngine;

// The list item prefab and the panel the items go under.
public partial class UnitListScroller
{
	public UnitListItem unitListItem;
	public Transform listPanel;
}
