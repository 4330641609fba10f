/*
 * Shows a character's four stat values next to their awakening bonuses, either at once or counted
 * up frame by frame. SetStats fills the current values from the level-only stats and, when
 * animating, fills target values from the full stats. Update then raises each current value by one
 * per frame until it reaches its target. When counting ends, Update shows the bonus texts once.
 */
using Prime31;
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class subMenu_AwakenStatsBonus : MonoBehaviour
{
	public void SetStats(Character c, bool animate)
	{
		this.c = c;
		
		m_CharAttributesTarget	= new int[m_CharAttributes.Length];
		m_CharAttributesCurrent	= new int[m_CharAttributes.Length];

		// Slot 1 is never filled, so it stays 0 in both arrays and always displays 0.
		m_CharAttributesCurrent[0] = Mathf.RoundToInt(c.maxHPLevelOnly);
		// Defense is scaled by 100 and rounded, so 0.25 shows as 25.
		m_CharAttributesCurrent[2] = Mathf.RoundToInt(c.Defense * 100);
		m_CharAttributesCurrent[3] = Mathf.RoundToInt(c.Speed);

		
		if (!animate)
			{
				m_CharAttributes[0].text = m_CharAttributesCurrent[0].ToString();
				m_CharAttributes[1].text = m_CharAttributesCurrent[1].ToString();
				m_CharAttributes[2].text = m_CharAttributesCurrent[2].ToString();
				m_CharAttributes[3].text = m_CharAttributesCurrent[3].ToString();
				
				// Only the HP bonus is computed, as full max HP minus level-only HP. Slots 2 and 3
				// show +0, and slot 1 keeps its existing text.
				m_AwakenAttributes[0].text = "+" + (c.maxHP - c.maxHPLevelOnly).ToString();
				m_AwakenAttributes[2].text = "+" + ((int)(0) ).ToString();
				m_AwakenAttributes[3].text = "+" + ((int)(0)).ToString();
			}
		else
		{
			m_CharAttributesTarget = new int[m_CharAttributes.Length];
			// Only HP has a target above its start value, so HP is the only stat that counts up.
			m_CharAttributesTarget[0] = Mathf.RoundToInt(c.maxHP);
			m_CharAttributesTarget[2] = Mathf.RoundToInt(c.Defense * 100);
			m_CharAttributesTarget[3] = Mathf.RoundToInt(c.Speed);
			
			// Bonus texts stay blank until the count finishes.
			m_AwakenAttributes[0].text = String.Empty;
			m_AwakenAttributes[1].text = String.Empty;
			m_AwakenAttributes[2].text = String.Empty;
			m_AwakenAttributes[3].text = String.Empty;
		}

		// Clearing this lets Update show the bonuses once for this call.
		m_StatsPopped = false;
		m_Animating = animate;
	}
	
	private void Update()
	{
		if(m_Animating)
		{
			// The flag is set again only if some value is still below its target. For example, HP
			// rising from 500 to 520 counts for 20 frames and stops on the 21st.
			m_Animating = false;
			m_EffectSpawnTime += Time.deltaTime;

			for(int i = 0; i < m_CharAttributes.Length; ++i)
			{
				if(m_CharAttributesCurrent[i] < m_CharAttributesTarget[i])
				{
					m_Animating = true;
					m_CharAttributesCurrent[i]++;
 					// An effect spawns only in frames where the timer has passed its limit. The
 					// timer is reset after the loop, so every stat rising in that frame gets an
 					// effect.
 					if(m_EffectSpawnTime > m_EffectSpawnTimeMax) 
 					{
 						VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.magicPurpleFlashSmall, m_CharAttributes[i].rectTransform, Vector3.zero, 5.0f);
 					}
				}
			}
			if(m_EffectSpawnTime > m_EffectSpawnTimeMax) 
			{
 				m_EffectSpawnTime = 0f;
			}

			m_CharAttributes[0].text = m_CharAttributesCurrent[0].ToString();
			m_CharAttributes[1].text = m_CharAttributesCurrent[1].ToString();
			m_CharAttributes[2].text = m_CharAttributesCurrent[2].ToString();
			m_CharAttributes[3].text = m_CharAttributesCurrent[3].ToString();

			// Once counting stops, one flash plays on each bonus label and their texts are filled;
			// m_StatsPopped keeps this from repeating.
			if(!m_Animating && !m_StatsPopped)
			{
				m_StatsPopped = true;
				for (int i = 0; i < m_AwakenAttributes.Length; i++)
				{
					VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.magicPurpleFlashDouble, m_AwakenAttributes[i].rectTransform, new Vector3(0,0.45f,0), 5.0f);
				}
				
				m_AwakenAttributes[0].text = "+" + (c.maxHP - c.maxHPLevelOnly).ToString();
				m_AwakenAttributes[2].text = "+" + ((int)(0) ).ToString();
				m_AwakenAttributes[3].text = "+" + ((int)(0)).ToString();
			}
		}
	}

}
