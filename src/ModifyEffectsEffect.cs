/*
 * Base for effects that act on other effects held by a set of characters. Subclasses decide which
 * effects qualify, how each one is changed for real, and how it is changed for preview. Apply and
 * the preview walk the same character set, which is just applyTo by default, and call the subclass
 * hook for each qualifying effect. CalculateModificationCount walks the same set and only counts.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class ModifyEffectsEffect : Effect
{
	protected abstract bool ShouldModifyEffect(Effect effect);
	protected abstract void ModifyEffect(Effect effect, int hitNumber);
	protected abstract void ModifyEffectPreview(List<BattleCharacter> possibleTargets, Effect effect);

	/// <summary>
	/// Counts qualifying effects and weights Burning by its remaining turns. A Burning effect with
	/// 3 turns left plus one other match gives 4.
	/// </summary>
	public virtual int CalculateModificationCount()
	{
		int count = 0;
		List<BattleCharacter> set = this.GetCharacterSet();
		for (int i = 0; i < set.Count; i++)
		{
			List<Effect> effects = set[i].character.GetAllEffects(false);
			for (int j = 0; j < effects.Count; j++)
			{
				if (this.ShouldModifyEffect(effects[j]))
				{
					// A Burning effect counts once for each remaining turn of its damage over time
					if (effects[j].type == EffectType.Burning && effects[j].durationRemaining > 0)
					{
						count += effects[j].durationRemaining;
					}
					else
					{
						count += 1;
					}
				}
			}
		}

		return count;
	}

	public override void Apply(int hitNumber = -1)
	{
		// applyTo is flagged for a refresh even when a subclass's character set leaves it out.
		applyTo.SetValueUpdateRequired();
		PerformModifications(hitNumber);
	}

	public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets)
	{
		PreviewModifications(possibleTargets);
		return base.ApplyEffectPreview(possibleTargets);
	}

	private void PerformModifications(int hitNumber)
	{
		List<BattleCharacter> set = GetCharacterSet();
		for (int i = 0; i < set.Count; i++)
		{
			set[i].SetValueUpdateRequired();

			// Make a copy of the list since effects may be removed from the character's effect list.
			List<Effect> effects = new List<Effect>(set[i].character.GetAllEffects(false));

			for (int j = 0; j < effects.Count; j++)
			{
				if (this.ShouldModifyEffect(effects[j]))
				{
					ModifyEffect(effects[j], hitNumber);
				}
			}
		}
	}

	private void PreviewModifications(List<BattleCharacter> possibleTargets)
	{
		List<BattleCharacter> set = GetCharacterSet();
		for (int i = 0; i < set.Count; i++)
		{
			set[i].SetValueUpdateRequired();
			// The preview pass walks the live list rather than a copy.
			List<Effect> effects = set[i].character.GetAllEffects(false);
			for (int j = 0; j < effects.Count; j++)
			{
				if (this.ShouldModifyEffect(effects[j]))
				{
					ModifyEffectPreview(possibleTargets, effects[j]);
				}
			}
		}
	}

	/// <summary>
	/// Subclasses override this to widen the set. Each call builds a new list.
	/// </summary>
	protected virtual List<BattleCharacter> GetCharacterSet()
	{
		return new List<BattleCharacter>() { applyTo };
	}
}
