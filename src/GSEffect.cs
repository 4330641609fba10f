[System.Serializable]
public class GSEffect : GSStaticData<GSEffect>
{
	public string effectID;
	public string typeID;
	public EffectType type;
	public string property;
	// Turns the effect stays on the character; 0 for one that lands at once.
	public int duration;
	public float chance;
	public int stacksRequired;
	// The effect that plays after this one, working on its result.
	public string sequenceEffectID;
	public StatType statAffected;
	public EffectTargetType statAffectedTarget;
	public StatType statSource;
	public EffectTargetType statSourceTarget;
	public bool doesDirectDamage;
	public float fraction;
	public string resistanceType;
	public bool isPermanent;
	public bool isVisible = true;
}
