/// <summary>
/// Taunt effect. applyTo will be forced to attack caster every time its up
/// </summary>
public class TauntEffect : Effect
{
    public override void OnTurnStart( BattleCharacter activeCharacter )
    {
        // Plays only on the turns of the taunted fighter's opponents.
        if( activeCharacter.isHeroTeam == this.applyTo.isHeroTeam )
            return;
        
        this.caster.StartCoroutine( PlayInAnimation() );
    }
}
