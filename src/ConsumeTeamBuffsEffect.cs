using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

/*
 * The logic for this skill effect.
 * This skill removes all of the player's positive effects (with the exception of the caster)
 * and applies a 200% ATK UP that only lasts for 1 turn
 */
public class ConsumeTeamBuffsEffect : Effect
{
    /// <summary>
    /// Strips every consumable effect from teammates, skipping the caster; the attack boost comes
    /// from the sequence effect.
    /// </summary>
    public override IEnumerator ApplySpecial(int hitNumber = -1) {
        List<BattleCharacter> team = caster.isHeroTeam ? BattleManager.Instance().GetHeroTeam() : BattleManager.Instance().GetEnemyTeam();
        foreach (BattleCharacter bc in team) {
            if ( bc == caster) {
                continue;
            }
            
            // Copied into a list first so removal does not alter the sequence being enumerated.
            List<Effect> consumed = bc.character.GetAllEffects().Where(x => IsConsumable(x)).ToList( );
            foreach ( Effect effect in consumed ) {
                bc.character.RemoveEffect(effect);
            }
        }

        yield break;
    }

    public int FindNumberConsumable( ) {
        List<BattleCharacter> team = caster.isHeroTeam ? BattleManager.Instance().GetHeroTeam() : BattleManager.Instance().GetEnemyTeam();
        // The caster's own effects are not counted, as ApplySpecial does not remove them.
        int numConsumed = team.Aggregate( 0, (count, bc) => {
                return bc == caster ? count : count + bc.character.GetAllEffects().Count( x => IsConsumable(x) ) ;
            }
        );

        return numConsumed;
    }

    /// <summary>
    /// Passive-skill effects are never consumed, even when beneficial and cleansable.
    /// </summary>
    private bool IsConsumable( Effect effect ) {
        return effect.isBeneficial && effect.isBuffOrDebuff && effect.isCleansable && !effect.sourceSkill.isPassive;
    }

    public override Effect sequenceEffect {
        get {
            // Built once; the consumable count is read when first accessed, so it must happen
            // before ApplySpecial removes the effects.
            if ( (_sequenceEffect == null) && (sequenceStaticEffect != null) ) {
                // Create the sequence effect normally
                _sequenceEffect = FromStaticEffect(sequenceStaticEffect, sourceSkill, caster, target);

                // Now modfiy out amount to boost our stats by modifying _sequenceEffect.previousAmount so that
                // we get our 200% boost for each positive effect consumed
                float numConsumed = FindNumberConsumable( );
                // With amount 2 and three consumed buffs, previousAmount becomes 6.
                _sequenceEffect.previousAmount = amount * numConsumed;
            }
            return _sequenceEffect;
        }
    }
}
