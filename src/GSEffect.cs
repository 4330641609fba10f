[System.Serializable]
public class GSEffect : GSStaticData<GSEffect>
{
	public EffectType type;
	public StatType statAffected;
	public EffectTargetType statAffectedTarget;
	public StatType statSource;
	public EffectTargetType statSourceTarget;
	public bool doesDirectDamage;
	public float statSourceFraction;
	public float fraction;
	public string resistanceType;
	public bool isPermanent;
	public bool isVisible = true;
}
