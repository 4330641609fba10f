/// <summary>
/// Has no direct effect. Its sequence effect is built once, on first access, from
/// sequenceStaticEffect, with CalculateUtilityValue as its previousAmount; that value is 1 here,
/// and subclasses override it.
/// </summary>
public class UtilizeEffect : Effect
{
    public override bool hasNoDirectEffect { get { return true; } }
	public override Effect sequenceEffect
	{
		get
		{
		    if( _sequenceEffect == null && sequenceStaticEffect != null )
		    {
                _sequenceEffect = Effect.FromStaticEffect( sequenceStaticEffect, sourceSkill, caster, target, 1 );
				if( _sequenceEffect != null )
				{
					_sequenceEffect.previousAmount = CalculateUtilityValue();
				}
			}
			return _sequenceEffect;
		}
	}
	
	public virtual float CalculateUtilityValue()
	{
		return 1;
	}
}
