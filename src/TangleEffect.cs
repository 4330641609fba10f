/*
 * When its holder takes attack damage, may apply the static effect named by effectID. The applied
 * effect is built fresh for each hit and only goes on if its chance roll passes. The result of the
 * damage handling always comes from the base call. It also renders while inactive, uses an
 * animator visual whose cleanup fires the death trigger for half a second, and scales by one over
 * the duration.
 */
using UnityEngine;

public class TangleEffect : Effect
{
    public override bool rendersInactive { get { return true; } }
	protected override bool hasAnimatorVisualEffect{ get { return true; } }
	protected override int animatorVisualEffectCleanUpTrigger { get { return Animator.StringToHash( "death" ); } }
	protected override float animatorVisualEffectCleanUpDuration { get { return 0.5f; } }
	
	/// <summary>
	/// Example: a duration of 4 gives 0.25; durations below 1 count as 1, so the factor is at most
	/// 1.
	/// </summary>
	protected override float durationFactor { get { return 1f / Mathf.Max( 1, duration ); } }
	
	public override bool OnDamageEffectApplied( BattleCharacter attacker, float damageAmount, bool isAttackDamage, int hitNumber )
    {
        // Non-attack damage or an empty effectID goes straight to the base handling.
        if( !isAttackDamage || Core.Str.IsEmpty( effectID ) )
        {
            return base.OnDamageEffectApplied( attacker, damageAmount, isAttackDamage, hitNumber );
        }
        
        GSEffect staticEffect = GSStaticData<GSEffect>.ByID( effectID );
        if( staticEffect == null )
        {
            Debug.LogError( "TangleEffect.UpdateApplications: Invalid application effect id \"" + effectID + "\" on tangle with effect id \"" + id + "\"." );
            return base.OnDamageEffectApplied( attacker, damageAmount, isAttackDamage, hitNumber );
        }
        
        // Check to see if it should apply
        Effect effectToApply = Effect.FromStaticEffect( staticEffect, sourceSkill, caster, applyTo, 1 );
        // Built with this effect's skill and caster and with the tangled character as its target;
        // on a passed roll, each step of its sequence is applied with this hit number.
        if( effectToApply.RollForChance( effectToApply.chance, hitNumber ) )
        {
            for( int i = 0, count = effectToApply.sequence.Count; i < count; i++ )
            {
                effectToApply.sequence[i].Apply( hitNumber );
            }
        }
        
        return base.OnDamageEffectApplied( attacker, damageAmount, isAttackDamage, hitNumber );
    }
}
