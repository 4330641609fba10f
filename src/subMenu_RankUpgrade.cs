/*
 * Shows a hero's stats before and after a rank-up and counts them up on screen. Setup expects the
 * character already at its new rank. It lowers the rank by one to read the old stats, restores it
 * to read the new ones, and stores both sets and their differences as rounded integers.
 * StartStatsAnim then lets Update raise each displayed stat by one per tick until every stat
 * reaches its target. AnimDone writes the gain labels and loops the pulse animation.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public partial class subMenu_RankUpgrade : SubMenu
{
	public subMenu_RankUpgrade()
	{
		m_EffectOffset = Vector2.zero;
	}

	public void Setup( Character character )
	{
		ResetDisplay();

		m_RankupStarAnim.SetActive( false );

		starsCurrent.SetStars( character.rank, -10, false );

		m_Character = character;

		// Stepping the rank down reads the previous rank's stats, and the step back up restores
		// the character, so the two reads differ only by rank.
		character.rank = character.rank - 1;

		m_StatCurrMaxLevel = character.maxLevel;
		m_StatCurrHP = Mathf.RoundToInt( character.maxHP );
		m_StatCurrAtt = Mathf.RoundToInt( character.attackDamageBasic );
		// Defense is scaled by 100 to show as a whole percentage; for example, 0.256 becomes 26.
		m_StatCurrDef = Mathf.RoundToInt( character.Defense * 100.0f );
		m_StatCurrSkl = Mathf.RoundToInt( character.skillPower );
		m_StatCurrSpeed = Mathf.RoundToInt( character.speed );
		m_StatCurrPower = Mathf.RoundToInt( character.displayPower );

		character.rank = character.rank + 1;

		m_StatNewMaxLevel = character.maxLevel;
		m_StatNewHP = Mathf.RoundToInt( character.maxHP );
		m_StatNewAtt = Mathf.RoundToInt( character.attackDamageBasic );
		m_StatNewDef = Mathf.RoundToInt( character.Defense * 100.0f );
		m_StatNewSkl = Mathf.RoundToInt( character.skillPower );
		m_StatNewSpeed = Mathf.RoundToInt( character.speed );
		m_StatNewPower = Mathf.RoundToInt( character.displayPower );

		m_MaxLevelGain = m_StatNewMaxLevel - m_StatCurrMaxLevel;
		// The gains are differences of already rounded integers, so they match the count-up
		// exactly; for example, HP 1000 to 1150 gives +150.
		m_HpGain = Mathf.RoundToInt( m_StatNewHP - m_StatCurrHP );
		m_DamageGain = Mathf.RoundToInt( m_StatNewAtt - m_StatCurrAtt );
		m_DefenseGain = Mathf.RoundToInt( m_StatNewDef - m_StatCurrDef );
		m_SkillGain = Mathf.RoundToInt( m_StatNewSkl - m_StatCurrSkl );
		m_SpeedGain = Mathf.RoundToInt( m_StatNewSpeed - m_StatCurrSpeed );
		m_PowerGain = Mathf.RoundToInt( m_StatNewPower - m_StatCurrPower );

		// Max-rank characters show the gem for the next rarity up.
		rarityGemImage.SetSprite( string.Format( c_RarityGemName, character.isMaxRank ? character.rarity + 1 : character.rarity ) );

		DisplayStats();

		txtHeroClass.text = character.localizedName.ToUpper();
		txtHeroName.text = character.localizedDisplayName.ToUpper();

		m_RarityBanner.Initialize( character );
	}

	public void StartStatsAnim()
	{
		m_AnimStarted = true;
	}

	void AnimDone()
	{
		txtStats_nextMaxLevel.text = "+" + m_MaxLevelGain;
		txtStats_nextHP.text = "+" + m_HpGain;
		txtStats_nextAtt.text = "+" + m_DamageGain;
		txtStats_nextSkl.text = "+" + m_SkillGain;
		txtStats_nextDef.text = "+" + m_DefenseGain + "%";
		txtStats_nextSpeed.text = "+" + m_SpeedGain;
		txtStats_nextPower.text = "+" + m_PowerGain;

		m_AnimStarted = false;

		// Reloads the current values from the character, which is at its new rank again, so the
		// final display matches the real stats.
		m_StatCurrMaxLevel = m_Character.maxLevel;
		m_StatCurrHP = Mathf.RoundToInt( m_Character.maxHP );
		m_StatCurrAtt = Mathf.RoundToInt( m_Character.attackDamageBasic );
		m_StatCurrDef = Mathf.RoundToInt( m_Character.Defense * 100.0f );
		m_StatCurrSkl = Mathf.RoundToInt( m_Character.skillPower );
		m_StatCurrSpeed = Mathf.RoundToInt( m_Character.speed );
		m_StatCurrPower = Mathf.RoundToInt( m_Character.displayPower );

		DisplayStats();

		m_RankupSpine.loop = true;
		m_RankupSpine.AnimationName = "Pulse";
	}

	void ResetDisplay()
	{
		txtStats_nextMaxLevel.text = string.Empty;
		txtStats_nextHP.text = string.Empty;
		txtStats_nextAtt.text = string.Empty;
		txtStats_nextSkl.text = string.Empty;
		txtStats_nextDef.text = string.Empty;
		txtStats_nextSpeed.text = string.Empty;
		txtStats_nextPower.text = string.Empty;

		txtStats_curMaxLevel.text = string.Empty;
		txtStats_curHP.text = string.Empty;
		txtStats_curAtt.text = string.Empty;
		txtStats_curSkl.text = string.Empty;
		txtStats_curDef.text = string.Empty;
		txtStats_curSpeed.text = string.Empty;
		txtStats_curPower.text = string.Empty;
	}

	void DisplayStats()
	{
		txtStats_curMaxLevel.text = string.Empty + m_StatCurrMaxLevel;
		txtStats_curHP.text = string.Empty + m_StatCurrHP;
		txtStats_curAtt.text = string.Empty + m_StatCurrAtt;
		txtStats_curSkl.text = string.Empty + m_StatCurrSkl;
		txtStats_curDef.text = string.Empty + m_StatCurrDef + "%";
		txtStats_curSpeed.text = string.Empty + m_StatCurrSpeed;
		txtStats_curPower.text = string.Empty + m_StatCurrPower;
	}

	void Update()
	{
		if( m_AnimStarted )
		{
			// The leftover time is dropped when a tick fires, so at most one step happens per
			// frame.
			m_AnimTick += Time.deltaTime;

			if( m_AnimTick >= c_AnimTickMax )
			{
				// m_FxTick counts steps. On the step where it reaches 5, each stat that moved gets
				// a flash effect, and the counter then resets to zero.
				m_FxTick += 1;

				m_AnimTick = 0;

				bool changedStats = false;

				if( TryIncreaseNewStat( ref m_StatCurrMaxLevel , ref m_StatNewMaxLevel , ref changedStats ) )
				{
					if( m_FxTick >= 5.0f )
					{
						VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small , txtStats_curMaxLevel.rectTransform , m_EffectOffset , 5.0f );
					}
				}
				if( TryIncreaseNewStat( ref m_StatCurrHP , ref m_StatNewHP , ref changedStats ) )
				{
					if( m_FxTick >= 5.0f )
					{
						VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small , txtStats_curHP.rectTransform , m_EffectOffset , 5.0f );
					}
				}
				if( TryIncreaseNewStat( ref m_StatCurrAtt , ref m_StatNewAtt , ref changedStats ) )
				{
					if( m_FxTick >= 5.0f )
					{
						VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small , txtStats_curAtt.rectTransform , m_EffectOffset , 5.0f );
					}
				}
				if( TryIncreaseNewStat( ref m_StatCurrSkl , ref m_StatNewSkl , ref changedStats ) )
				{
					if( m_FxTick >= 5.0f )
					{
						VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small , txtStats_curSkl.rectTransform , m_EffectOffset , 5.0f );
					}
				}
				if( TryIncreaseNewStat( ref m_StatCurrDef , ref m_StatNewDef , ref changedStats ) )
				{
					if( m_FxTick >= 5.0f )
					{
						VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small , txtStats_curDef.rectTransform , m_EffectOffset , 5.0f );
					}
				}
				if( TryIncreaseNewStat( ref m_StatCurrSpeed , ref m_StatNewSpeed , ref changedStats ) )
				{
					if( m_FxTick >= 5.0f )
					{
						VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small , txtStats_curSpeed.rectTransform , m_EffectOffset , 5.0f );
					}
				}
				if( TryIncreaseNewStat( ref m_StatCurrPower , ref m_StatNewPower , ref changedStats ) )
				{
					if( m_FxTick >= 5.0f )
					{
						VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small , txtStats_curPower.rectTransform , m_EffectOffset , 5.0f );
					}
				}

				if( m_FxTick >= 5.0f )
				{
					m_FxTick = 0.0f;
				}

				DisplayStats();

				// The animation finishes on the first tick where no stat moved. For example, HP
				// 1000 to 1003 takes three moving ticks and a fourth that calls AnimDone. Sounds
				// play only on the tick where m_FxTick was just reset.
				if( !changedStats )
				{
					AnimDone();
				}
				else if( m_FxTick == 0.0f )
				{
					Singleton<AudioManager>.Instance.PlaySoundAndForget( "ui_character_rankup_shine" );
					Singleton<AudioManager>.Instance.PlaySoundAndForget( "ui_character_rankup_pop" );
				}
			}
		}
	}

	/// <summary>
	/// Steps i by one only while it is below iNew, so a target at or below the current value never
	/// changes it. changed is only ever set to true, which lets one flag gather the result of all
	/// seven calls in Update.
	/// </summary>
	bool TryIncreaseNewStat( ref int i , ref int iNew , ref bool changed )
	{
		if( i < iNew )
		{
			++i;
			changed = true;

			return true;
		}

		return false;
	}

	public void ChangeTopConfig()
	{
		if( VillageManager.Instance != null )
		{
		}
	}
}
