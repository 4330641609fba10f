/*
 * Animates an experience bar from a character's experience before a reward to the experience after
 * it. ShowExp computes the starting, final and per-level values and draws the static bar.
 * ShowExpGainAnimated then starts a timed fill whose length grows with the levels crossed, or, if
 * that character is already animating, extends the running animation through AddToAnimation.
 * Update interpolates total experience along m_AnimationCurve, calls LevelUp at each level
 * threshold (raising OnLevelUp), redraws the gained bar, spawns tick effects, and raises
 * OnExpAnimationComplete once the timer passes the duration.
 */
using UnityEngine;
using UnityEngine.UI;

using Core;

public partial class RewardXPBar : MonoBehaviour
{
	public static float BASE_ANIMATION_DURATION = 1.3f;
	/// <summary>
	/// The duration is capped at this value however many levels are gained.
	/// </summary>
	static float MAX_ANIMATION_DURATION = 5.0f;
	static float ADDITIONAL_DURATION_PER_LEVEL = 0.5f;
	static float MAX_FILL_AMOUNT = 0.98f;
	static float TICK_FX_INTERVAL = 0.05f;

	public event levelUpEvent OnLevelUp;
	public event expAnimationCompleteEvent OnExpAnimationComplete;

	public int GetCurrentLevel()
	{
		return m_CurrentLevel;
	}

	public bool IsAnimating()
	{
		return m_Animating;
	}

	public void ShowExpGainAnimated(Character character, int expGained)
	{
		// For the same character, a running animation is extended rather than restarted.
		if(m_Animating && m_Character.id == character.id)
		{
			AddToAnimation(expGained);
			return;
		}

		ShowExp(character, expGained);

		// The gain bar starts where the base bar ends.
		m_GainedXPBar.fillAmount = m_XPBar.fillAmount;

		// Nothing animates if the cap at max level leaves no gain.
		if(m_GainedXP > 0)
		{
			SpawnTickFX();
			m_Animating = true;
			m_Timer = 0.0f;
			// Example: crossing a level-difference of 1.6 gives 1.3 + 0.5 * 1.6 = 2.1 seconds.
			m_AnimationDuration = BASE_ANIMATION_DURATION + ADDITIONAL_DURATION_PER_LEVEL * CalculateLevelDifference(m_StartingTotalXP, m_FinalTotalXP, m_Character.rarity);
			m_AnimationDuration = Mathf.Min(m_AnimationDuration, MAX_ANIMATION_DURATION);
		}
   }
	
	public void ShowExp(Character character, int expGained = 0)
	{
		m_Character = character;

		// displayExp is treated as already including the gain.
		m_StartingTotalXP = m_Character.displayExp - expGained;
		// Experience shown never exceeds the total needed for maxLevel.
		m_FinalTotalXP = Mathf.Min(m_Character.displayExp, GSLevelExperience.total(m_Character.maxLevel, m_Character.rarity));
		m_GainedXP = m_FinalTotalXP - m_StartingTotalXP;

		m_CurrentLevel = GSLevelExperience.levelFromExperience(m_Character.rarity, m_StartingTotalXP);
		m_CurrentLevelTotalXP = GSLevelExperience.total(m_CurrentLevel, m_Character.rarity);
		m_LevelUpXP = GSLevelExperience.toNext(m_CurrentLevel, m_Character.rarity);

		// Example: level total 100, toNext 50, start 120 gives a fill of 0.4.
		float currentFill = ((float)m_StartingTotalXP - m_CurrentLevelTotalXP) / m_LevelUpXP;

		bool isHero = m_CurrentLevel >= character.maxLevel;

		if(isHero)
		{
			m_XPBar.color = ColorConstants.xpBarRewardFull;
			m_XPBar.fillAmount = 1.0f;
		}
		else
		{
			m_XPBar.color = ColorConstants.xpBarReward;
			m_XPBar.fillAmount = currentFill;
		}

		m_GainedXPBar.color = ColorConstants.xpBarRewardGain;
		m_GainedXPBar.fillAmount = 0.0f;

		// m_Character was assigned above, so this fires whenever an animation is running, and the
		// event carries the values just computed.
		if(m_Animating && m_Character == character)
		{
			EndAnimation();
		}

		m_Animating = false;

		if(m_XPText != null)
		{
			m_XPText.text = (m_StartingTotalXP - m_CurrentLevelTotalXP) + " / " + m_LevelUpXP;
		}

		Debug.Log("RewardXPBar.AddToAnimation: Starting xp: " + m_StartingTotalXP
					+ " final xp: " + m_FinalTotalXP 
					+ " level total xp: " + m_CurrentLevelTotalXP);
	}

	void AddToAnimation(int addAmount)
	{
		// The addition is trimmed so the final value stays within the maxLevel total; with nothing
		// left, it returns early.
		addAmount = Mathf.Min(addAmount, GSLevelExperience.total(m_Character.maxLevel, m_Character.rarity) - m_FinalTotalXP);

		if(addAmount <= 0)
		{
			return;
		}

		// Re-times the animation so the value shown now stays the same. Example: start 0, final
		// 100, duration 2, timer 1 gives 50; adding 100 with 0.5 extra seconds gives timer = 50 /
		// 200 * 2.5 = 0.625, and Lerp(0, 200, 0.25) is still 50.
		float currentProportion = Mathf.Lerp(m_StartingTotalXP, m_FinalTotalXP, m_Timer / m_AnimationDuration);
		float additionalAnimationDuration = ADDITIONAL_DURATION_PER_LEVEL * CalculateLevelDifference(m_FinalTotalXP, m_FinalTotalXP + addAmount, m_Character.rarity);
		m_GainedXP += addAmount;
		m_FinalTotalXP += addAmount;
		m_AnimationDuration += additionalAnimationDuration;
		m_Timer = (currentProportion - m_StartingTotalXP) / (m_FinalTotalXP - m_StartingTotalXP) * m_AnimationDuration;

		Debug.Log("RewardXPBar.AddToAnimation: Added xp " + addAmount + " additional duration: " + additionalAnimationDuration
					+ " sanity check: " + currentProportion + " == " + Mathf.Lerp(m_StartingTotalXP, m_FinalTotalXP, m_Timer / m_AnimationDuration));
	}

	/// <summary>
	/// Adds the fraction of the starting level already reached, the fraction into the ending level
	/// if it differs, and the whole levels between them. Example: 40% into level 3 to 20% into
	/// level 5 gives 0.4 + 0.2 + 1 = 1.6; within a single level, only the starting fraction counts.
	/// </summary>
	float CalculateLevelDifference(float startingExp, float endingExp, int rarity)
	{
		float startingLevel = GSLevelExperience.levelFromExperience(rarity, (int)startingExp);
		float endingLevel = GSLevelExperience.levelFromExperience(rarity, (int)endingExp);

		float startingLevelTotalExp = GSLevelExperience.total((int)startingLevel, rarity);
		float endingLevelTotalExp = GSLevelExperience.total((int)endingLevel, rarity);
		float startingLevelToNext = GSLevelExperience.toNext((int)startingLevel, rarity);
		float endingLevelToNext = GSLevelExperience.toNext((int)endingLevel, rarity);

		float levelDifference = 0.0f;
		if(startingLevelToNext > 0.0f)
		{
			levelDifference += (startingExp - startingLevelTotalExp) / startingLevelToNext;
		}
		if(endingLevel - startingLevel > 0.0f && endingLevelToNext > 0.0f)
		{
			levelDifference += (endingExp - endingLevelTotalExp) / endingLevelToNext;
		}
		if(endingLevel - startingLevel > 1.0f)
		{
			levelDifference += endingLevel - 1.0f - startingLevel;
		}

		return levelDifference;
	}

	void PositionTickFXAnchor()
	{
		if(m_FXAnchor == null)
		{
			return;
		}

		// Puts the effect anchor at the gain bar's current fill along x.
		m_FXAnchor.anchorMax = new Vector2(m_GainedXPBar.fillAmount, m_FXAnchor.anchorMax.y);
		m_FXAnchor.anchorMin = new Vector2(m_GainedXPBar.fillAmount, m_FXAnchor.anchorMin.y);
		m_FXAnchor.anchoredPosition = Vector2.zero;	
	}

	void SpawnTickFX()
	{
		if(m_TickFXPrefab == null)
		{
			return;
		}

		PositionTickFXAnchor();

		// Recorded so Update spawns the next tick after the fill moves by more than
		// TICK_FX_INTERVAL.
		m_LastTickAtFillAmount = m_GainedXPBar.fillAmount;

		GameObject go = Instantiate(m_TickFXPrefab);
		go.transform.localScale = new Vector3(0.07f, 0.08f, 1.0f);
		go.transform.SetParent(m_FXAnchor, false);
		go.transform.localPosition = Vector3.zero;

		Destroy(go, 3.0f);
	}

	/// <summary>
	/// The base bar empties because the new level starts at zero; the next Update redraws the gain
	/// bar against the new level's values.
	/// </summary>
	void LevelUp()
	{
		m_CurrentLevel += 1;
		m_CurrentLevelTotalXP = GSLevelExperience.total(m_CurrentLevel, m_Character.rarity);
		m_LevelUpXP = GSLevelExperience.toNext(m_CurrentLevel, m_Character.rarity);
		m_XPBar.fillAmount = 0.0f;

		if(OnLevelUp != null)
		{
			OnLevelUp.Invoke(m_CurrentLevel);
		}
	}

	void EndAnimation()
	{
		m_Animating = false;

		if(OnExpAnimationComplete != null)
		{
			OnExpAnimationComplete.Invoke(m_StartingTotalXP, m_FinalTotalXP);
		}
	}

	void Update()
	{
		if(!m_Animating) return;

		m_Timer += Time.deltaTime;

		float currentValue = Mathf.Lerp(m_StartingTotalXP, m_FinalTotalXP, m_AnimationCurve.Evaluate(m_Timer / m_AnimationDuration));

		// At most one level is gained per frame; EPSILON keeps float error from missing an exact
		// threshold.
		if(m_LevelUpXP > 0 && currentValue - m_CurrentLevelTotalXP + Util.EPSILON >= m_LevelUpXP)
		{
			LevelUp();
		}

		currentValue -= m_CurrentLevelTotalXP;
		// A toNext of zero shows a full bar.
		float currentFill = m_LevelUpXP > 0 ? currentValue / m_LevelUpXP : 1.0f;
		m_GainedXPBar.fillAmount = currentFill;

		PositionTickFXAnchor();

		if(Mathf.Abs(currentFill - m_LastTickAtFillAmount) > TICK_FX_INTERVAL)
		{
			SpawnTickFX();
		}

		if(m_XPText != null)
		{
			m_XPText.text = Mathf.FloorToInt((currentValue + Util.EPSILON)) + " / " + m_LevelUpXP;
		}

		// The timer may overshoot slightly, so the last frame can evaluate the curve slightly past
		// 1.
		if(m_Timer > m_AnimationDuration)
		{
			EndAnimation();
		}
	}
}
