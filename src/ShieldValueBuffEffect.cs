/*
 * Scales the stat-change fraction by the ratio of shield to max HP of either the caster or the
 * target, chosen by statSourceTarget.
 */
using UnityEngine;

public class ShieldValueBuffEffect : StatChangeEffect
{
    public override float fraction
    {
        get
        {
            if( statSourceTarget == EffectTargetType.Caster )
            {
                return caster.character.shield / caster.character.maxHP * base.fraction;
            }
            else if( statSourceTarget == EffectTargetType.Target )
            {
                return target.character.shield / target.character.maxHP * base.fraction;
            }
            
            // Any other statSourceTarget leaves the base fraction unscaled.
            return base.fraction;
        }
    }
}
