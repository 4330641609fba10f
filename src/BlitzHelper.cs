// The signed-in player and the facts of this session that the whole game reads.
public static class BlitzHelper
{
	public static LocalUser currentUser;
	public static bool startSceneRan;
	public static string internalVersion = string.Empty;
}
