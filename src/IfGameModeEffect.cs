/*
 * Passes when the battle's game mode matches the text in property.
 */
using UnityEngine;
using System;

public class IfGameModeEffect : ConditionalEffect
{
	public static readonly string PVE_SPECIAL_CASE = "PvE";
	public static readonly string PVP_SPECIAL_CASE = "PvP";

	public IfGameModeEffect() : base()
	{
	}

	public override bool ThresholdMet()
	{
		// An empty property never passes.
		if (Core.Str.IsEmpty(this.property))
		{
			return false;
		}
		else if (Core.Str.Equals(this.property, PVE_SPECIAL_CASE))
		{
			return BattleInitData.isPvE;
		}
		else if (Core.Str.Equals(this.property, PVP_SPECIAL_CASE))
		{
			return BattleInitData.isPvP;
		}
		else
		{
			// Any other text is parsed as a GameMode name. An unknown name makes Enum.Parse throw
			// ArgumentException, which is logged and treated as not met.
			try
			{
				GameMode gameMode = (GameMode)Enum.Parse(typeof(GameMode), this.property);
				return BattleInitData.gameMode == gameMode;
			}
			catch(ArgumentException)
			{
				Debug.LogError("IfGameModeEffect.ThresholdMet: Effect with id " + this.id + " has the invalid game mode " + this.property + ".");
				return false;
			}
		}
	}
}
