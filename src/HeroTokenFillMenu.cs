/*
 * Animates a hero's token bar toward the next rank. Initialize stores the character and the tokens
 * just gained, then starts DoFill. DoFill starts the bar at the count held before the gain and
 * raises it to the count held now, moving the tick effect along the bar's edge and looping a
 * counting sound until the bar stops.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class HeroTokenFillMenu : MonoBehaviour
{
	
	public void Initialize(GSCharacter c, int tokensGained, bool enableAnimate = true)
	{
		this.character = c;
		this.tokens = tokensGained;
		base.StartCoroutine(this.DoFill(enableAnimate));
	}

	
	public IEnumerator DoFill(bool enableAnimate = true)
	{
		Character unit = BlitzHelper.currentUser.GetUnitByClassID(this.character.classID);
		int rank;
		if (unit != null)
		{
			rank = unit.rank;
		}
		else
		{
			rank = 1;
		}
		// A unit the user doesn't own yet is treated as rank 1 when looking up the rank-up cost.
		GSCharacterRankUp rankUpCost = GSCharacterRankUp.GetRankUpCosts(this.character.id, this.character.rarity, rank);
		if (rankUpCost != null && BlitzHelper.currentUser.items.ContainsKey(this.character.tokenItemID))
		{
			// With a cost of 20, 15 tokens held and 5 gained, the bar starts at (15 - 5) / 20 =
			// 0.5 and heads for 15 / 20 = 0.75. The text reads "15 / 20", with the count clamped
			// to between 1 and the cost.
			this.fillVal = (float)Mathf.Clamp(BlitzHelper.currentUser.items[this.character.tokenItemID] - this.tokens, 0, rankUpCost.tokenQuantity) / rankUpCost.tokenQuantity;
			this.targetFillVal = (float)BlitzHelper.currentUser.items[this.character.tokenItemID] / rankUpCost.tokenQuantity;
			this.progressText.text = Mathf.Clamp(BlitzHelper.currentUser.items[this.character.tokenItemID], 1, rankUpCost.tokenQuantity) + " / " + rankUpCost.tokenQuantity;
			if (enableAnimate)
			{
				this.progressBar.fillAmount = this.fillVal;
			}
			else
			{
				this.progressBar.fillAmount = this.targetFillVal;
			}
		}
		else
		{
			Debug.LogError("RankupCraftReq is null");
		}
		this.PositionTickFXAnchor();
		if (enableAnimate)
		{
			yield return new WaitForSeconds(0.5f);
			if (this.fillVal < 1f && this.fxTick != null)
			{
				this.tickSoundResult = Singleton<AudioManager>.Instance.PlaySound("ui_victorypanel_playerxp_count_loop", 0f, false);
			}
			else
			{
				this.StopSound();
			}
			if (this.fxTick != null)
			{
				this.fxTick.SetActive(true);
			}
			// The fill rises 0.5 per second, so going from 0.5 to 0.75 takes half a second. A
			// target above 1 snaps in once the fill passes 1, and the bar itself is clamped to 1.
			while (this.fillVal < this.targetFillVal)
			{
				this.fillVal += Time.deltaTime * 0.5f;
				this.PositionTickFXAnchor();
				if (this.fillVal >= this.targetFillVal || this.fillVal > 1f)
				{
					this.fillVal = this.targetFillVal;
				}
				this.progressBar.fillAmount = Mathf.Clamp(this.fillVal, 0f, 1f);
				yield return null;
			}
			// The tick effect is destroyed here, so a later fill on this object runs without it.
			if (this.fxTick != null)
			{
				UnityEngine.Object.Destroy(this.fxTick);
			}
			this.StopSound();
		}
		yield break;
	}

	
	/// <summary>
	/// Moves the anchor's x to the bar's current fill fraction so the effect sits at the bar's
	/// edge.
	/// </summary>
	private void PositionTickFXAnchor()
	{
		if (this.m_FXAnchor == null)
		{
			return;
		}
		this.m_FXAnchor.anchorMax = new Vector2(this.progressBar.fillAmount, this.m_FXAnchor.anchorMax.y);
		this.m_FXAnchor.anchorMin = new Vector2(this.progressBar.fillAmount, this.m_FXAnchor.anchorMin.y);
		this.m_FXAnchor.anchoredPosition = Vector2.zero;
	}

	
	public void StopSound()
	{
		if (this.tickSoundResult != null)
		{
			Singleton<AudioManager>.Instance.StopSound(this.tickSoundResult, 0.1f);
		}
	}

	
	public Text progressText;

	
	public Image progressBar;

	
	private float fillVal = 0f;

	
	private float targetFillVal = 0f;

	
	private GSCharacter character;

	
	private int tokens;

	
	public RectTransform m_FXAnchor;

	
	public GameObject fxTick;

	
	private PlaySoundResult tickSoundResult;
}
