// The moments of an action that its state handler is told of.
public partial class ActionStateHandler
{
	public enum ActionEvents
	{
		StartActionEvent,
		ProjectileEvent,
		HitEvent
	}
}
