using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The level-up panel's experience gauge and row counters: a row that carries a listItem_LevelUpStat
// counts up its value while the experience tick sound loops (LevelUpAnimation and OnDisable stop it).
public partial class submenu_LevelUp
{
	// The counters run as long as the portrait takes to shrink back, after which the tick sound stops.
	private const float COUNTER_DURATION = .3f;

	// The experience row counts from the hero's total experience before to the total after.
	private void AnimateExpGauge()
	{
		listItem_LevelUpStat expStat = m_EXPProgress != null ? m_EXPProgress.GetComponent<listItem_LevelUpStat>() : null;
		if (expStat != null)
		{
			expStat.Setup(startingTotalExp, endingTotalExp);
		}

		if (m_levelUpTickSound == null)
		{
			m_levelUpTickSound = Singleton<AudioManager>.Instance.PlaySound("ui_victorypanel_playerxp_count_loop");
		}
	}

	// Counts up the row at the index, when that row has a counter.
	private IEnumerator itemCounter(int index, List<RectTransform> items)
	{
		listItem_LevelUpStat stat = items[index] != null ? items[index].GetComponent<listItem_LevelUpStat>() : null;
		if (stat == null)
		{
			yield break;
		}
		yield return stat.Animate(COUNTER_DURATION);
	}
}
