/*
 * Raid-event damage counter that is hidden outside raid events. When given a new total, it counts
 * from the shown value to the target over 0.8 seconds by linear interpolation in Update, then
 * snaps to the exact target. For example, going from 100 to 500, the counter shows 300 at 0.4
 * seconds.
 */
using UnityEngine;

public partial class DamageCounter : MonoBehaviour
{
	public void Initialize()
	{
		if (!BattleInitData.isRaidEvent || BattleInitData.raidEvent == null)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);

		// Redisplays whatever total is already stored, so the counter keeps its value when it is
		// reinitialized.
		SetCurrentDamage(m_CurrentDamage);
	}

	public void StartDamageCountAnimation(int damageCount)
	{
		m_Animating = true;
		m_AnimationTimer = 0.0f;

		float deltaDamage = damageCount - m_CurrentDamage;

		m_FromDamage = m_CurrentDamage;
		m_ToDamage = damageCount;
	}

	private void PlayPersonalBestAnimation()
	{
	}

	private void SetCurrentDamage(float currentDamage)
	{
		if (!BattleInitData.isRaidEvent || BattleInitData.raidEvent == null)
		{
			return;
		}

		// The epsilon keeps float error from dropping a whole value such as 500 just below the
		// integer before flooring.
		m_CurrentDamage = Mathf.FloorToInt(currentDamage + Core.Util.EPSILON);
		LocUtil.AssignText(m_DamageCounterText, GameUtil.FormatNumber(m_CurrentDamage));
	}

	private void EndAnimation()
	{
		m_Animating = false;
		SetCurrentDamage(m_ToDamage);
	}

	private void UpdateAnimation()
	{
		m_AnimationTimer += Time.deltaTime;
		float fracCompleted = Mathf.Clamp01(m_AnimationTimer / ANIMATION_DURATION);
		SetCurrentDamage(Mathf.Lerp(m_FromDamage, m_ToDamage, fracCompleted));

		// Strict comparison means the last frame runs with fracCompleted clamped to 1 before
		// EndAnimation writes the exact target.
		if (m_AnimationTimer > ANIMATION_DURATION)
		{
			EndAnimation();
		}
	}

	private void Update()
	{
		if (m_Animating)
		{
			UpdateAnimation();
		}
	}

	private static float ANIMATION_DURATION = 0.8f;
}
