/*
 * Shows a vertical rage meter for a raid event's boost level. Initialize loads the event's tiers,
 * hides both spine graphics, places the tier markers and fills the slider. The fill comes from the
 * cached boost level, with each tier taking an equal share. Update counts the decay text down once
 * a second and calls Refresh after the update timer passes the interval. OnSliderChanged plays
 * effects when the fill rises or reaches the top tier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class EventRaidRageBoostMeter : MonoBehaviour
{
	static EventRaidRageBoostMeter()
	{
		// Refresh interval in seconds.
		s_UpdateInterval = 10f;
	}

	public void Initialize(RaidEvent raidEvent, string eventID)
	{
		m_Event = raidEvent;
		// AddRange appends, so calling Initialize twice would duplicate the tiers.
		m_BoostTiers.AddRange(GSRaidEventBoostTier.ByEventID(eventID));

		// Hide both animation graphics until we are in a state of boost
		m_SkeletonGraphic.Initialize(false);
		m_SkeletonGraphic.gameObject.SetActive(false);
		m_LoopingGraphic.Initialize(false);
		m_LoopingGraphic.gameObject.SetActive(false);

		SetTierMarkers();
		Refresh();
	}

	public void Refresh()
	{
		SetupSlider();
	}

	void SetTierMarkers()
	{
		if(m_BoostTiers.Count == 0)
		{
			return;
		}

		// Example: 4 tiers on a height of 400 step through yMin, +100, +200 and +300. The first
		// tier is skipped, so markers sit at the three inner boundaries, each labeled with its
		// tier's MinLevel.
		float height = m_MarkerParent.rect.height / m_BoostTiers.Count;
		float posY = m_MarkerParent.rect.yMin;
		float posX = 0f;
		for(int i = 0; i < m_BoostTiers.Count; i++)
		{
			Vector2 position = new Vector2(posX, posY);
			if(i > 0) // Single marker per item, skip the first one in the list
			{
				CreateMarker(m_BoostTiers[i], position);
			}
			posY += height;
		}
	}

	void CreateMarker(GSRaidEventBoostTier tier, Vector2 position)
	{
		var gameObject = GameObject.Instantiate(m_MarkerPrefab);
		if(gameObject != null)
		{
			RectTransform gameObjectTransform = gameObject.transform as RectTransform;
			gameObjectTransform.SetParent(m_MarkerParent, false);
			gameObjectTransform.anchoredPosition = position;
			var markerItem = gameObject.GetComponent<listItem_EventRaidBoostMarker>();
			markerItem.Setup(m_Event, tier);
			gameObject.SetActive(true);

			m_Markers.Add(markerItem);
		}
	}

	void SetupSlider()
	{
		m_BoostSlider.value = GetInterpolatedValue();

		// The multiplier label's y becomes twice the fill rect's local yMax, while its x is kept.
		float markerPosition = m_BoostSlider.fillRect.rect.yMax * 2;
		m_MultiplierTracker.anchoredPosition = new Vector2(m_MultiplierTracker.anchoredPosition.x, markerPosition);
	}

	public void OnSliderChanged()
	{
		// Requires at least one tier and a cached boost for this event.
		int topBoostIndex = m_BoostTiers.Count - 1;
		var progress = RaidEventManager.Instance.GetCachedBoost(m_Event.id);
		var currentLevel = (progress).GetCurrentLevel();

		// The looping effect stays on while the level is at or above the top tier's minimum.
		if (currentLevel >= m_BoostTiers[topBoostIndex].MinLevel)
		{
			m_LoopingGraphic.gameObject.SetActive(true);
			m_LoopingGraphic.AnimationState.SetAnimation(0, "Rage_Meter_Bar_Full_FX_Loop", true);
			m_LoopingGraphic.AnimationState.Update(0);
		}
		else
		{
			m_LoopingGraphic.gameObject.SetActive(false);
		}

		// A one-shot effect plays only when the fill increases. The full-bar version plays at or
		// above the top tier's maximum. The stored value is then updated for the next comparison.
		if(m_BoostSlider.value > m_OldSliderValue)
		{
			m_SkeletonGraphic.gameObject.SetActive(true);
			if(currentLevel >= m_BoostTiers[topBoostIndex].MaxLevel)
			{
				m_SkeletonGraphic.AnimationState.SetAnimation(0, "Rage_Meter_Bar_Full_FX", false);
			}
			else
			{
				m_SkeletonGraphic.AnimationState.SetAnimation(0, "Rage_Meter_Small_Increase_FX", false);
			}
			m_SkeletonGraphic.AnimationState.Update(0);
		}
		
		m_OldSliderValue = m_BoostSlider.value;
	}

	/// <summary>
	/// Tiers below the level add a full share each. The tier containing the level adds an
	/// interpolated share, sets the multiplier and decay text, and stops. Example: tiers 0–10,
	/// 10–20 and 20–30 at level 15 give 1/3 + 0.5×1/3 = 0.5. A level on a shared bound matches the
	/// earlier tier.
	/// </summary>
	float GetInterpolatedValue()
	{
		float percentagePerTier = 1f / m_BoostTiers.Count;
		float result = 0f;

		var progress = RaidEventManager.Instance.GetCachedBoost(m_Event.id);
		int currentLevel = progress == null ? 0 : progress.GetCurrentLevel();
		for(int i = 0; i < m_BoostTiers.Count; i++)
		{
			if (currentLevel >= m_BoostTiers[i].MinLevel &&
				currentLevel <= m_BoostTiers[i].MaxLevel)
			{
				float minVal = m_BoostTiers[i].MinLevel;
				float interpVal = Mathf.InverseLerp(minVal, m_BoostTiers[i].MaxLevel, currentLevel);
				float adjustedVal = MathUtil.ConvertRange(interpVal, 0f, 1f, 0f, percentagePerTier);
				result += adjustedVal;

				m_Multiplier.text = String.Format("{0}x", m_BoostTiers[i].Multiplier.ToString());
				m_DecaySeconds = progress == null ? 0 : progress.GetSecondsUntilMultiplierDecay();
				m_DecayTimer.text = TimeStringConverter.SecToString(m_DecaySeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
				// The refresh countdown restarts only when a tier contains the level.
				m_UpdateTimer = 0f;

				break;
			}
			else if (currentLevel > m_BoostTiers[i].MaxLevel)
			{
				result += percentagePerTier;
			}
		}
		return result;
	}

	public void OnInfoButtonClicked()
	{
		Tooltip tooltip = Tooltip.Get();
		tooltip.OpenTooltip("RageMeter");
	}

	private void Update()
	{
		// Calcuate decay timer every second
		m_DisplayTimer += Time.deltaTime;
		m_UpdateTimer += Time.deltaTime;
		// One second is subtracted rather than zeroing the timer, so leftover time carries over.
		// Between refreshes, the decay seconds are counted down locally.
		if (m_DisplayTimer > 1)
		{
			m_DisplayTimer--;
			m_DecaySeconds--;
			m_DecayTimer.text = TimeStringConverter.SecToString(m_DecaySeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
		}

		// Update the display every X seconds to get an accurate number
		if (m_UpdateTimer > s_UpdateInterval)
		{
			Refresh();
		}
	}
}
