/// <summary>
/// Marker with an animator visual. On clean-up it fires the Death trigger, hashed once for the
/// class, and allows 0.5 for that animation to run.
/// </summary>
public class MarkEffect : Effect
{
	public MarkEffect() : base()
	{
	}

	protected override bool hasAnimatorVisualEffect
	{
		get { return true; }
	}

	static readonly int mark_effect_death_hash = UnityEngine.Animator.StringToHash("Death");

	protected override int animatorVisualEffectCleanUpTrigger
	{
		get { return MarkEffect.mark_effect_death_hash; }
	}

	protected override float animatorVisualEffectCleanUpDuration
	{
		get { return 0.5f; }
	}
}
