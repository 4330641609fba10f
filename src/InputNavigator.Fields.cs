using UnityEngine.EventSystems;

// The event system whose selection the arrow keys move.
public partial class InputNavigator
{
	private EventSystem system;
}
