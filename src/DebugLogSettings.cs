// Switches for the extra debug logs of the battle and chat code. All off unless a developer turns
// one on.
public static class DebugLogSettings
{
	public static bool BattleManagerGeneralLogs;
	public static bool BattleManagerInitializationLogs;
	public static bool BattleManagerWaveStartLogs;
	public static bool BattleManagerTurnOrderLogs;
	public static bool BattleManagerTimers;
	public static bool BattleCharacterGeneralLogs;
	public static bool ChatLogs;
}
