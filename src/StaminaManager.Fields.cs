// StaminaManager's fields (the methods are in StaminaManager.cs).
public partial class StaminaManager
{
	// The stamina the server last gave, and its server time; regeneration counts from there.
	public float stamina;
	public long staminaTimestamp;

	// The clock error is logged once.
	private bool errorShown;
}
