using UnityEngine;

/// <summary>
/// PlayerPrefs kept apart per game mode (server environment): each key is stored under the
/// mode's name, so a dev build and a release build on one device keep their own logins and
/// settings.
/// </summary>
public static class BlitzPlayerPrefs
{
	public enum GameMode
	{
		Dev,
		Stable,
		RC,
		Release
	}

	private static GameMode s_GameMode = GameMode.Dev;

	public static void setupGameMode(GameMode gameMode)
	{
		s_GameMode = gameMode;
	}

	private static string Key(string key)
	{
		return s_GameMode.ToString() + "_" + key;
	}

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(Key(key));
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(Key(key));
	}

	public static int GetInt(string key, int defaultValue = 0)
	{
		return PlayerPrefs.GetInt(Key(key), defaultValue);
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(Key(key), value);
	}

	public static string GetString(string key, string defaultValue = "")
	{
		return PlayerPrefs.GetString(Key(key), defaultValue);
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(Key(key), value);
	}
}
