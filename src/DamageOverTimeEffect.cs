// Stays on the character and hurts it at the start of each of its turns, its amount spread over
// the effect's duration.
public class DamageOverTimeEffect : Effect
{
	protected override float durationFactor { get { return 1f / UnityEngine.Mathf.Max(1, duration); } }

	protected override float baseDamage
	{
		get { return statAffected == StatType.hp ? amount : 0f; }
	}

	public override void OnTurnStart(BattleCharacter activeCharacter)
	{
		if (activeCharacter != applyTo || applyTo.character.isDead || durationRemaining <= 0)
		{
			return;
		}
		applyTo.SetValueUpdateRequired();
		ApplyDamage(applyTo, setAmount * effectPowerAOEMultiplier * durationFactor, true, false, false, false);
	}
}
