/// <summary>
/// A tooltip button on the raid and tournament menus.
/// </summary>
public class RWFTooltipButton : TooltipButton
{
}
