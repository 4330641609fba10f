// The quick loot stamina as last told by the server, when, and whether a clock error was logged.
public partial class QuickLootStaminaManager
{
	private float quickLootStamina;
	private long quickLootStaminaTimestamp;
	private bool errorShown;
}
