/// <summary>
/// A tooltip button on list items (guild member event points).
/// </summary>
public class ToolTipTrigger : TooltipButton
{
}
