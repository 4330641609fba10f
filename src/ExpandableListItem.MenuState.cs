public partial class ExpandableListItem
{
	/// <summary>
	/// The three states an item's menu can be in.
	/// </summary>
	public enum MenuState
	{
		closed,
		inTransition,
		open
	}
}
