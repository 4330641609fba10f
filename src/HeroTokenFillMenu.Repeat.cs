/*
 * Animates a hero's rank-up token bar from the token count before a reward to the count after it.
 * Initialize stores the character and the tokens just gained, then starts the DoFill coroutine.
 * DoFill reads the owned token total and the rank-up cost for the unit's current rank. It then
 * sets the bar, either straight to the final value or animated over several frames.
 * PositionTickFXAnchor keeps an effect anchor at the bar's fill edge, and StopSound ends the
 * looping tick sound.
 */
using UnityEngine;
using System.Collections;

public partial class HeroTokenFillMenu : MonoBehaviour
{
	public void Initialize(GSCharacter c, int tokensGained, bool enableAnimate = true)
	{
		character = c;
		tokens = tokensGained;
		StartCoroutine(DoFill(enableAnimate));
	}

    public IEnumerator DoFill(bool enableAnimate = true)
    {
        // A character with no unit yet is treated as rank 1 when looking up the rank-up cost.
        var unit = BlitzHelper.currentUser.GetUnitByClassID(character.classID);
        var rank = unit == null ? 1 : unit.rank;
        GSCharacterRankUp rankUpCost = GSCharacterRankUp.GetRankUpCosts(character.id, (int)character.rarity, rank);

        if (rankUpCost != null && BlitzHelper.currentUser.items.ContainsKey(character.tokenItemID))
        {
            // Start fraction is owned tokens minus those just gained, kept within 0..cost. For
            // example, cost 10, owned 7, gained 3 gives 0.4, a target of 0.7 and the text "7 /
            // 10". The target is not clamped, so it can exceed 1.
            fillVal = Mathf.Clamp(BlitzHelper.currentUser.items[character.tokenItemID] - tokens, 0, rankUpCost.tokenQuantity) / (float)rankUpCost.tokenQuantity;
            targetFillVal = (float)BlitzHelper.currentUser.items[character.tokenItemID] / (float)rankUpCost.tokenQuantity;
            // The displayed count is shown as at least 1 and at most the cost.
            progressText.text = Mathf.Clamp(BlitzHelper.currentUser.items[character.tokenItemID], 1, rankUpCost.tokenQuantity) + " / " + rankUpCost.tokenQuantity;

            if (enableAnimate)
            {
                progressBar.fillAmount = fillVal;
            }
            else
            {
                progressBar.fillAmount = targetFillVal;
            }
        }
        else
        {
            Debug.LogError("RankupCraftReq is null");
        }

            PositionTickFXAnchor();

        if (enableAnimate == false)
        {
            yield break;
        }

        // The half-second pause shows the old value before the fill starts.
        yield return new WaitForSeconds(0.5f);

        if (fillVal < 1f && fxTick != null)
        {
            tickSoundResult = Singleton<AudioManager>.Instance.PlaySound("ui_victorypanel_playerxp_count_loop");
        }
        else
        {
            StopSound();
        }

        if (fxTick != null)
        {
            fxTick.SetActive(true);
        }

        while (fillVal < targetFillVal)
        {
            // The bar fills at half a bar per second.
            fillVal += Time.deltaTime * 0.5f;

            PositionTickFXAnchor();

            // Once the value passes a full bar, it jumps straight to the target, which ends the
            // loop even when the target is above 1.
            if (fillVal >= targetFillVal || fillVal > 1f)
            {
                fillVal = targetFillVal;
            }

            progressBar.fillAmount = Mathf.Clamp(fillVal, 0, 1f);

            yield return null;
        }

        if (fxTick != null)
        {
            Destroy(fxTick);
        }

        StopSound();
    }

    void PositionTickFXAnchor()
    {
        if (m_FXAnchor == null)
        {
            return;
        }

        // The anchor's min and max x are set to the fill fraction, so the effect sits at the bar's
        // moving edge.
        m_FXAnchor.anchorMax = new Vector2(progressBar.fillAmount, m_FXAnchor.anchorMax.y);
        m_FXAnchor.anchorMin = new Vector2(progressBar.fillAmount, m_FXAnchor.anchorMin.y);
        m_FXAnchor.anchoredPosition = Vector2.zero;
    }

    public void StopSound()
    {
        if (tickSoundResult != null)
        {
            Singleton<AudioManager>.Instance.StopSound(tickSoundResult, .1f);
        }
    }
}
