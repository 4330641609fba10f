/*
 * Animates one level-up stat row from zero to its new value. Setup stores the values and resets
 * both labels, and Animate must then be run as a coroutine to count up the total and the gain
 * together.
 */
using UnityEngine;
using System.Collections;

public partial class listItem_LevelUpStat : MonoBehaviour
{
	public void Setup(float startAmount, float endAmount, bool percent = false)
	{
		this.startAmount = startAmount;
		this.endAmount = endAmount;
		this.percent = percent;
		amount.text = "0" + (percent ? "%" : string.Empty);
		increase.text = "+0" + (percent ? "%" : string.Empty);
	}

	/// <summary>
	/// Both labels count up from zero, not from startAmount. With startAmount 10, endAmount 15 and
	/// duration 1, the labels read 6 and +2 after 0.4 seconds. A duration of zero or less skips the
	/// loop and jumps straight to the final values.
	/// </summary>
	public IEnumerator Animate(float duration)
	{
		float start = Time.time;
		float change = endAmount - startAmount;
		while (Time.time - start < duration)
		{
			float progress = Mathf.Clamp01((Time.time - start) / duration);
			float curAmount = Mathf.Lerp(0f, endAmount, progress);
			float curIncrease = Mathf.Lerp(0f, change, progress);
			amount.text = GameUtil.FormatNumber(Mathf.RoundToInt(curAmount)) + (percent ? "%" : string.Empty);
			increase.text = "+" + GameUtil.FormatNumber(Mathf.RoundToInt(curIncrease)) + (percent ? "%" : string.Empty);
			yield return null;
		}
		// Once the loop ends, both labels get their exact final values, a flash effect and a
		// sound. This covers the last frame, which falls short of full progress.
		VillageEffects effect = VillageEffects.Get();
		effect.InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, amount.rectTransform, new Vector2(-0.1f, 0f), 5f);
		VillageEffects effect2 = VillageEffects.Get();
		effect2.InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, increase.rectTransform, new Vector2(0f, 0f), 5f);
		amount.text = GameUtil.FormatNumber(Mathf.RoundToInt(endAmount)) + (percent ? "%" : string.Empty);
		increase.text = "+" + GameUtil.FormatNumber(Mathf.RoundToInt(change)) + (percent ? "%" : string.Empty);
		AudioManager instance = Singleton<AudioManager>.Instance;
		instance.PlaySoundAndForget("ui_text_overlay_01");
	}
}
