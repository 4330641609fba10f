/*
 * Passes when m_EffectRemoved is set, which RemoveEffectsEffect does before running its chained
 * effect.
 */
using UnityEngine;

public class IfEffectRemovedEffect : ConditionalEffect
{
	public bool m_EffectRemoved;

	public IfEffectRemovedEffect() : base()
	{
	}

	public override bool ThresholdMet()
	{
		return m_EffectRemoved;
	}
}
