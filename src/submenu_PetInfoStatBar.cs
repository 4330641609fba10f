/*
 * Draws one pet stat row: text, a bar whose width grows with the stat's maximum, and a fill for
 * the current amount. When a refresh of the same pet raises the amount, a three-part Spine flash
 * plays and is hidden after its duration. With no pet, the row shows a zero amount.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public partial class submenu_PetInfoStatBar : MonoBehaviour {
	/// <summary>
	/// Bar widths range from 120 to 240, scaled by how the stat's maximum compares to
	/// maxAmountForLegendaryPrimary.
	/// </summary>
	private static float barMaxWidth = 240f;
	private static float barMinWidth = 120f;

	public void Setup(Pet pet, Pet.Stat stat){
		if(pet != null){
			// The flash plays only when the same pet object is shown again, not when switching
			// pets. lastAmount is kept per bar.
			bool sameAmount = this.pet == pet;
			this.pet = pet;
			gameObject.SetActive(true);

			icon.SetSprite(stat.icon);
			float newAmount = stat.amount;
			bool amountIncreased = newAmount > lastAmount;
			lastAmount = newAmount;
			// For example, a percent stat of 0.15 reads "+15% " followed by the stat name.
			text.text = "+" + (Mathf.RoundToInt(stat.isPercent ? newAmount * 100 : newAmount)) + (stat.isPercent ? "%" : "") + " " + stat.statBarName;

			Vector2 newBarSize = bar.sizeDelta;
			float barSizeWidthSpread = barMaxWidth - barMinWidth;
			// For example, a maxAmount equal to maxAmountForLegendaryPrimary gives 240, and half
			// of it gives 180.
			newBarSize.x = barMinWidth + stat.maxAmount / stat.maxAmountForLegendaryPrimary * barSizeWidthSpread;
			bar.sizeDelta = newBarSize;

			Vector3 newFillScale = fill.localScale;
			newFillScale.x = stat.amount / stat.maxAmount;
			bool fillFull = stat.amount == stat.maxAmount;
			fill.localScale = newFillScale;

			flashMid.transform.localScale = new Vector3((newBarSize.x - 26) / 41.5f, 1, 1);

			HideFX();
			if(sameAmount){
				if(amountIncreased)
					Flash(fillFull);
			}
			tooltipButton.SetTooltip(stat.tooltipIDForPetStatType);
		}else{
			SetupWithoutPet(stat);
		}

	}

	private void SetupWithoutPet(Pet.Stat stat){
		pet = null;
		float amount = 0;

		text.text = "+" + (Mathf.RoundToInt(stat.isPercent ? amount * 100 : amount)) + (stat.isPercent ? "%" : "") + " " + stat.statBarName;
		Vector3 newFillScale = fill.localScale;
		newFillScale.x = 0;
		fill.localScale = newFillScale;
		tooltipButton.SetTooltip(stat.tooltipIDForPetStatType);
	}

	private void Flash(bool full){
		foreach(SkeletonGraphic s in new List<SkeletonGraphic>{flashLeft, flashMid, flashRight}){
			s.gameObject.SetActive(true);
		}

		flashLeft.AnimationState.SetAnimation(0, "Bar", false);
		flashLeft.AnimationState.Update(0f);
		flashMid.AnimationState.SetAnimation(0, "Bar", false);
		flashMid.AnimationState.Update(0f);
		flashRight.AnimationState.SetAnimation(0, (full ? "Bar_Full" : "Bar"), false);
		flashRight.AnimationState.Update(0f);

		var animationStateData = flashRight.AnimationState.GetCurrent(0);
		// HideFX is scheduled for the length of the right flash divided by its time scale;
		// OnDisable cancels it.
		Invoke("HideFX", animationStateData.animation.duration / animationStateData.timeScale);
	}

	private void HideFX(){
		foreach(SkeletonGraphic s in new List<SkeletonGraphic>{flashLeft, flashMid, flashRight}){
			s.gameObject.SetActive(false);
		}
	}

	private void OnDisable() {
		CancelInvoke();
	}
}
