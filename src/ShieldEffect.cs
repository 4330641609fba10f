/*
 * Shield that stores its amount. Its preview adds setAmount to the preview shield total and
 * returns it. It counts as a controller hit only when it is visible.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShieldEffect : Effect
{
	public ShieldEffect() : base()
	{

	}

	public override bool storesAmount
	{
		get { return true; }
	}

	public override bool countsAsActionControllerHit
	{
		get { return isVisible; }
	}
	
	public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets)
	{
		applyTo.character.AddPreviewShield(setAmount);
		return setAmount;
	}
}
