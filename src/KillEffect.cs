/// <summary>
/// Kills by dealing damage equal to the holder's current HP after the base application. The preview
/// adds the previewed shield amount so that the shown damage also clears the shield.
/// </summary>
public class KillEffect : Effect
{
	public KillEffect() : base()
	{

	}

	public override void Apply(int hitNumber = -1)
	{
		base.Apply(hitNumber);
		this.applyTo.ApplyDamage(this.caster, this.applyTo.character.hp, true, this.breakdown, -1);
	}

	public override float ApplyEffectPreview(System.Collections.Generic.List<BattleCharacter> possibleTargets)
	{
		this.applyTo.character.ApplyDamagePreview(this.applyTo.character.hp+this.applyTo.character.GetPreviewShieldAmount());
		return base.ApplyEffectPreview(possibleTargets);
	}
}
