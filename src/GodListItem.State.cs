// What a guild god's row is offered for: choosing a titan, or selecting the chosen one.
public partial class GodListItem
{
	public enum State
	{
		chooseTitan,
		selectTitan
	}
}
