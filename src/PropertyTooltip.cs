/// <summary>
/// A tooltip button showing the tooltip of a hero's affinity (property).
/// </summary>
public class PropertyTooltip : TooltipButton
{
}
