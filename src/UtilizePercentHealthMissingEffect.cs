/*
 * The utility value is the affected character's fraction of missing HP, clamped to the range 0 to
 * 1, times amount. A null target or caster is logged and gives 1.
 */
using UnityEngine;

public class UtilizePercentHealthMissingEffect : UtilizeEffect
{
	public override float CalculateUtilityValue()
	{
		if( target == null )
		{
			Debug.LogError( Core.Str.Build( "UtilizePercentHealthMissingEffect.CalculateUtilityValue: Cannot calculate utility value for effect with id \"", id, "\" because its target is null." ) );
			return base.CalculateUtilityValue();
		}
		
		if( caster == null )
		{
			Debug.LogError( Core.Str.Build( "UtilizePercentHealthMissingEffect.CalculateUtilityValue: Cannot calculate utility value for effect with id \"", id, "\" because its caster is null." ) );
			return base.CalculateUtilityValue();
		}
		
		// Because of the clamp, hp above maxHP gives 0 rather than a negative value.
		return Mathf.Clamp01( ( applyTo.character.maxHP - applyTo.character.hp ) / applyTo.character.maxHP ) * amount;
	}
}
