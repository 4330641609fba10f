using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Logs, once each, the battle's consistency checks that failed: A, health share out of step with health;
/// C, a skill's cooldown unlike its static data; D, a unit's power unlike the user's copy;
/// E, an enemy dead before the damage recorded against it reached its health; F, a skill used
/// again before its cooldown ran out.
/// </summary>
public static class SanityChecks
{
	private static readonly HashSet<char> s_Failed = new HashSet<char>();

	public static void SanityCheckA() { Fail('A'); }
	public static void SanityCheckC() { Fail('C'); }
	public static void SanityCheckD() { Fail('D'); }
	public static void SanityCheckE() { Fail('E'); }
	public static void SanityCheckF() { Fail('F'); }

	private static void Fail(char check)
	{
		if (s_Failed.Add(check))
		{
			Debug.LogWarning("SanityChecks: check " + check + " failed.");
		}
	}
}
