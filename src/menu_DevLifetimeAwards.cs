/// <summary>
/// Game menu that adds nothing to GameMenu; its lifecycle region is empty.
/// </summary>
public class menu_DevLifetimeAwards : GameMenu
{
	#region Unity lifecycle
	#endregion
}
