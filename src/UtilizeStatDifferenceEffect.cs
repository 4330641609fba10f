/*
 * The utility value is the source character's statSource times fraction, minus the affected
 * character's statAffected. This is the same difference that StatCopyEffect computes, and it
 * becomes the sequence effect's previousAmount. A null target or caster is logged and gives 1.
 */
using UnityEngine;

public class UtilizeStatDifferenceEffect : UtilizeEffect
{
	public override float CalculateUtilityValue()
	{
		if( target == null )
		{
			Debug.LogError( Core.Str.Build( "UtilizeStatDifferenceEffect.CalculateUtilityValue: Cannot calculate utility value for effect with id \"", id, "\" because its target is null." ) );
			return base.CalculateUtilityValue();
		}
		
		if( caster == null )
		{
			Debug.LogError( Core.Str.Build( "UtilizeStatDifferenceEffect.CalculateUtilityValue: Cannot calculate utility value for effect with id \"", id, "\" because its caster is null." ) );
			return base.CalculateUtilityValue();
		}
		
		// The source side is the caster unless statSourceTarget is Target; the affected side is
		// the target unless statAffectedTarget is Caster.
		Character statSourceCharacter = ( statSourceTarget == EffectTargetType.Target ? target : caster ).character;
		Character statAffectedCharacter = ( statAffectedTarget == EffectTargetType.Caster ? caster : target ).character;
		
		float statSourceValue = statSourceCharacter.GetStatValue( statSource ) * fraction;
		float statAffectedValue = statAffectedCharacter.GetStatValue( statAffected );
		
		// Example: source stat 50, fraction 2 and affected stat 30 give 70; the result can be
		// negative.
		return statSourceValue - statAffectedValue;
	}
}
