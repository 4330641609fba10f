using System.Collections.Generic;
using System;
using UnityEngine;
using Prime31.StateKit;
using UnityEngine.Audio;

/// <summary>
/// This class helps test battle behaviors.
/// This class also holds the SkillUse class.
/// </summary>
public class BattleScripter: MonoBehaviour
{
	/// <summary>
	/// Hashes are compared against animator state hashes, so the strings must match the state names
	/// exactly.
	/// </summary>
	static readonly List<int> HASHED_SELECT_STATE_NAMES = new List<int>{ Animator.StringToHash( "Select_Loop" ), Animator.StringToHash( "idle2" ) };
	static readonly float FAIL_SAFE_SELECT_WAIT_TIME = 2;

	static public bool s_ScriptedBattle = false;

	[Serializable]
	public class SkillUse
	{
	}
}
