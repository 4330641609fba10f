/*
 * Shows a stat's value and its gain after a level-up, counting both up over a set time. Setup
 * stores the values and shows zeros. The Animate coroutine then counts up, ends with a flash
 * effect and a sound, and sets the exact final numbers.
 */
using UnityEngine;
using System.Collections;
using DB;

public class listItem_LevelUpStat : MonoBehaviour
{
	public UnityEngine.UI.Text amount;
	public UnityEngine.UI.Text increase;

	public void Setup(float startAmount, float endAmount, bool percent=false)
	{
		this.startAmount = startAmount;
		this.endAmount = endAmount;
		this.percent = percent;

		amount.text = "0" + (percent ? "%" : string.Empty);
		increase.text = "+0" + (percent ? "%" : string.Empty);
	}

	/// <summary>
	/// The shown amount rises from 0 to endAmount and the increase from 0 to endAmount minus
	/// startAmount. With 100 to 150 over 2 seconds, at 1 second it shows 75 and +25.
	/// </summary>
	public IEnumerator Animate(float duration)
	{
		float start = Time.time;
		float change = endAmount - startAmount;

		while (Time.time - start < duration)
		{
			float progress = Mathf.Clamp01((Time.time - start) / duration);
			float curAmount = Mathf.Lerp(0, endAmount, progress);
			float curIncrease = Mathf.Lerp(0, change, progress);

			amount.text = GameUtil.FormatNumber(Mathf.RoundToInt(curAmount))+(percent ? "%" : string.Empty);
			increase.text = "+"+GameUtil.FormatNumber(Mathf.RoundToInt(curIncrease))+(percent ? "%" : string.Empty);

			yield return null;
		}

		VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, amount.rectTransform, new Vector2(-0.1f, 0), 5);
		VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, increase.rectTransform, new Vector2(0, 0), 5);

		// Final text is written after the loop, so the last frame always shows the exact rounded
		// values even if the loop ended early.
		amount.text = GameUtil.FormatNumber(Mathf.RoundToInt(endAmount)) + (percent ? "%" : string.Empty);
		increase.text = "+" + GameUtil.FormatNumber(Mathf.RoundToInt(change)) + (percent ? "%" : string.Empty);

		AudioManager.Instance.PlaySoundAndForget("ui_text_overlay_01");

	}

	private float startAmount;
	private float endAmount;
	private bool percent;
}
