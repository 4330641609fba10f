using System.Collections.Generic;

// Waits on its bearer until its hp falls to the effect's share of max hp, then plays the effect
// it chains into once.
public class ThresholdEffect : Effect
{
	private bool m_Triggered;

	public static void CheckThresholds(Character character, int hitNumber)
	{
		if (character == null || character.isDead)
		{
			return;
		}
		foreach (Effect effect in character.GetAllEffects())
		{
			ThresholdEffect threshold = effect as ThresholdEffect;
			if (threshold != null && !threshold.m_Triggered && character.hp <= character.maxHP * threshold.fraction)
			{
				threshold.m_Triggered = true;
				List<Effect> chain = threshold.sequence;
				for (int i = 1; i < chain.Count; i++)
				{
					if (chain[i].RollForChance(chain[i].chance, hitNumber))
					{
						chain[i].Apply(hitNumber);
					}
				}
			}
		}
	}
}
