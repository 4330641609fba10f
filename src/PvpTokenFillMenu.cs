/*
 * Plays the PvP daily-wins progress animation toward the next chest tier. DoFill takes the current
 * and needed win counts from the PvP database and sets the start and target fractions and the
 * label. It then runs a frame loop until the shared timeTillClose field runs out. After the
 * timeWaitToFill delay, the first fill step hides the token mesh, flies a coin onto the bar and
 * starts a looping sound. The bar then fills to its target, and the sound stops once the fill is
 * done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public partial class PvpTokenFillMenu : MonoBehaviour
{
	public IEnumerator DoFill(bool isRewardWin, int tier)
	{
		this.gameObject.SetActive(true);
		// After a reward win, the lookup uses one kill fewer, so the values describe the tier as
		// it stood before this win.
		winTierValues = DB.PvpDB.GetNextWinsRewardsValues(isRewardWin ? BlitzHelper.currentUser.pvpDailyKills -1 : BlitzHelper.currentUser.pvpDailyKills, tier);
        targetFillVal = (float)winTierValues.Key / winTierValues.Value;

		if (isRewardWin)
		{
			// A reward win always fills to a full bar and shows one more win. For example, values
			// 3/5 start at "3/5" (0.6) and end at "4/5". Without a reward, 3/5 runs from "2/5"
			// (0.4) to "3/5" (0.6).
			targetFillVal = 1;
			winTierValues = new KeyValuePair<int, int>(winTierValues.Key + 1, winTierValues.Value);
		}
		txtProgress.text = string.Format("{0}/{1}", winTierValues.Key - 1, winTierValues.Value);
		fillVal = ((float)(winTierValues.Key - 1)) / winTierValues.Value;
		progressBar.fillAmount = fillVal;

		// A key and value both zero means no tier is left, so the label says all chests are
		// claimed and the bar shows full.
		if (winTierValues.Value == 0 && winTierValues.Key == 0)
		{
			LocUtil.AssignText(txtProgress, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Pvp_AllChestsClaimed);
			progressBar.fillAmount = 1;
		}

		flyingCoin.gameObject.SetActive(false);
		bool particleEffectOn = false;
		DarkTonic.MasterAudio.PlaySoundResult fillSound = null;

		while (timeTillClose > 0)
		{
			timeTillClose -= Time.deltaTime;
			
			if (timeTillClose < 0)
			{
				yield return null;
			}
			else if (fillVal < targetFillVal)
			{
				timeWaitToFill -= Time.deltaTime;
				if (timeWaitToFill < 0)
				{
					if (!particleEffectOn)
					{
						if (GameObject.Find("token_pvp_mainmesh"))
                        {
							GameObject.Find("token_pvp_mainmesh").SetActive(false);   
						}
						else
						{
							Debug.LogError("token_pvp_mainmesh not found to hide! has the pvp token object been renamed?");
						}

						Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_shop_newitems_crowns");
						// The coin's laid-out position is its end point, and it is moved to a
						// fixed start point before tweening back over 0.6 s.
						flyingCoinEndPos = flyingCoin.rectTransform.anchoredPosition;
						flyingCoin.gameObject.SetActive(true);
						flyingCoin.rectTransform.anchoredPosition = new Vector2(548.5f, -62f);
						flyingCoin.rectTransform.DOAnchorPos(flyingCoinEndPos, 0.6f);
                        // The coroutine waits for the tween to finish, and timeTillClose is not
                        // reduced during this wait.
                        yield return new WaitForSeconds(0.6f);

                        flyingCoin.gameObject.SetActive(false);
						particleEffectOn = true;
						fillSound = Singleton<AudioManager>.Instance.PlaySound("ui_victorypanel_playerxp_count_loop");
                    }

                    // The bar fills at one full bar per second.
                    fillVal += Time.deltaTime * 1f;

                    if (fillVal >= targetFillVal)
                    {
                        fillVal = targetFillVal;
                        txtProgress.text = string.Format("{0}/{1}", winTierValues.Key, winTierValues.Value);
                    }

                    progressBar.fillAmount = Mathf.Clamp(fillVal, 0, 1f);
                }
            }
            else
            {
                // StopSound is called on every frame after the fill is done, until the loop exits.
                if (fillSound != null)
                {
                    Singleton<AudioManager>.Instance.StopSound(fillSound, 0.1f);
                }
            }

			yield return null;
		}

		yield return null;
	}
}
