/// <summary>
/// Holds static flags, all false by default, and one integer at zero, for other code to read; the
/// constructor does nothing.
/// </summary>
public class DevCheats 
{
	public static bool devEasyCombat = false;
	public static bool devHardCombat = false;
	public static bool devToughHeroes = false;
	public static bool devToughEnemies = false;
	public static bool devFriendlyHeroes = false;
	public static int devFriendBoost = 0;
	public static bool ignoreSocialLinks = false;

	public DevCheats()
	{
	}
}
