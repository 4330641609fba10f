// The stamina as last told by the server, when, and whether a clock error was logged.
public partial class StaminaManager
{
	private float stamina;
	private long staminaTimestamp;
	private bool errorShown;
}
