/*
 * Narrows last-gasp targets to living characters on the holder's own team, leaving out the holder
 * itself.
 */
using UnityEngine;

public class AlliesExclusiveLastGaspEffect : LastGasp2Effect
{
    public AlliesExclusiveLastGaspEffect() : base()
    {
    }

    protected override bool IsValidTarget(BattleCharacter battleCharacter)
    {
        return !battleCharacter.character.isDead && battleCharacter.isHeroTeam == this.applyTo.isHeroTeam && battleCharacter != this.applyTo;
    }
}
