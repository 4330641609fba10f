using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_DailyDungeon that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_DailyDungeon
{
	private static readonly string CURRENT_DAILY_DUNGEON_PREFKEY;
}
