// A tooltip explaining an effect, found by the effect's name.
[System.Serializable]
public class GSContextualTooltip : GSStaticData<GSContextualTooltip>
{
	// The GSTooltip that explains it.
	public string tooltipID;

	// Null when the effect has no tooltip.
	public static GSContextualTooltip GetContextualTooltipByID(string id)
	{
		return IDExists(id) ? ByID(id) : null;
	}
}
