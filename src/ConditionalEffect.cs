// An effect that does nothing itself: the effects chained after it play only when its condition
// holds.
public abstract class ConditionalEffect : Effect
{
	public abstract bool ThresholdMet();

	public override bool hasNoDirectEffect { get { return true; } }

	public override Effect sequenceEffect
	{
		get { return ThresholdMet() ? base.sequenceEffect : null; }
	}

	public override void Apply(int hitNumber = -1)
	{
	}
}
