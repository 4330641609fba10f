/*
 * Narrows last-gasp targets to living characters on the team opposite the holder's.
 */
using UnityEngine;

public class EnemiesLastGaspEffect : LastGasp2Effect
{
    public EnemiesLastGaspEffect() : base()
    {
    }

    protected override bool IsValidTarget(BattleCharacter battleCharacter)
    {
        return !battleCharacter.character.isDead && battleCharacter.isHeroTeam != this.applyTo.isHeroTeam;
    }
}
