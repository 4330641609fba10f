/*
 * Takes detrimental effects from the target's allies when statSourceTarget is Target, and
 * otherwise from the caster's allies.
 */
using System.Collections.Generic;

public class TransferDetrimentalEffectsFromAlliesEffect : TransferDetrimentalEffectsEffect
{
    protected override List<BattleCharacter> GetCharacterSet()
    {
        if( statSourceTarget == EffectTargetType.Target )
        {
            return target.GetAllies();
        }
        
        return caster.GetAllies();
    }
}
