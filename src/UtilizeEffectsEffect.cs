/*
 * The utility value is amount times the number of effects of resistanceType on the affected
 * character; three such effects with amount 0.1 give 0.3. A null target or caster is logged and
 * gives 1.
 */
using UnityEngine;

public class UtilizeEffectsEffect : UtilizeEffect
{
	public override float CalculateUtilityValue()
	{
		if( target == null )
		{
			Debug.LogError( Core.Str.Build( "UtilizeEffectsEffect.CalculateUtilityValue: Cannot calculate utility value for effect with id \"", id, "\" because its target is null." ) );
			return base.CalculateUtilityValue();
		}
		
		if( caster == null )
		{
			Debug.LogError( Core.Str.Build( "UtilizeEffectsEffect.CalculateUtilityValue: Cannot calculate utility value for effect with id \"", id, "\" because its caster is null." ) );
			return base.CalculateUtilityValue();
		}
		
		return applyTo.character.GetEffectsOfType( resistanceType ).Count * amount;
	}
}
