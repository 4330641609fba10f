/*
 * Moves random stealable, non-passive effects from the target to the caster, at most
 * stacksRequired of them. With stacksRequired 3 and two eligible effects, both are moved.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StealBuffEffect : Effect {
    public override IEnumerator ApplySpecial(int hitNumber = -1) {
        applyTo.SetValueUpdateRequired();

        List<Effect> allEffectsOnTarget = 
            applyTo.character.GetAllEffects(false).Where(x => x.isStealable && !x.sourceSkill.isPassive).ToList();

        int totalStacksPossible = Mathf.Min(stacksRequired, allEffectsOnTarget.Count);

        for (int i=0; i<totalStacksPossible; i++) {
            Effect effectToStealRandomly =
                allEffectsOnTarget[Random.Range(0, allEffectsOnTarget.Count)];
            applyTo.character.RemoveEffect(effectToStealRandomly);
            caster.character.StackEffect(effectToStealRandomly);
            // Dropping the stolen effect from the candidates stops the same effect from being
            // picked twice.
            allEffectsOnTarget.Remove(effectToStealRandomly);
        }
        yield break;
    }
}
