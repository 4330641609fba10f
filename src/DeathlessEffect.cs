// While on its bearer, gives a chance to come back when it dies.
public class DeathlessEffect : Effect
{
	public float chanceToResist { get { return chance; } }

	// Back with the effect's share of max hp, at least 1.
	public void Reincarnate()
	{
		if (applyTo == null || !applyTo.character.isDead)
		{
			return;
		}
		float hp = UnityEngine.Mathf.Max(1f, applyTo.character.maxHP * fraction);
		applyTo.ShowReviveTextTargetingThis();
		applyTo.Revive(hp);
	}
}
