// QuickLootStaminaManager's fields (the methods are in QuickLootStaminaManager.cs).
public partial class QuickLootStaminaManager
{
	// The quick-loot stamina the server last gave, and its server time; regeneration counts from there.
	public float quickLootStamina;
	public long quickLootStaminaTimestamp;

	// The clock error is logged once.
	private bool errorShown;
}
