/*
 * Drives a health bar for a battle character, showing health, shield and max health and animating
 * changes to them. Each frame it asks the character whether values changed and queues the new
 * targets. LerpValues then plays the queued changes one at a time into its own animated fields and
 * flags a redraw. UpdateDisplay compares the values to show (the character's preview values during
 * preview, otherwise the animated ones) with those animated fields to choose damage, heal, shield
 * and max-health highlights for the bars and text. SetBattleCharacter must be called before
 * anything is shown; it drops pending changes and jumps straight to the current values.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]public partial class DMHealthBar : MonoBehaviour {
	// Public methods
	public void SetBattleCharacter(BattleCharacter battleCharacter) {
		// Null input is ignored, so any previously bound character stays bound.
		if (battleCharacter == null) {
			return;
		}

		m_BattleCharacter = battleCharacter;
		// Clearing the queues before InitializeValues makes a character switch snap to the new
		// values instead of animating from the old character's values.
		ClearValueUpdates();
		InitializeValues();
		UpdateDisplay();

		// The icon is only replaced when the character has one; otherwise the sprite already set
		// stays.
		if (m_BossIcon != null && !Str.IsEmpty(m_BattleCharacter.character.bossIcon)) {
			m_BossIcon.SetSprite(m_BattleCharacter.character.bossIcon, false);
		}
	}

	public void ClearBattleCharacter() {
		// Update and OnEnable do nothing while this is null, so the bar keeps its last drawn
		// state.
		m_BattleCharacter = null;
	}

	// Is the health bar still updating values?
	public bool IsUpdating() {
		return m_ValueUpdates.Count > 0 || m_ValueUpdate != ValueUpdate.None;
	}

	// The stats displayed by default
	protected virtual void GetCurrentValues(out float maxHealth, out float health, out float shield) {
		// Max health is kept at 1 or more so the divisions in UpdateBars never divide by zero;
		// negative health or shield show as 0.
		maxHealth = Mathf.Max(m_BattleCharacter.character.maxHP, 1f);
		health = Mathf.Max(m_BattleCharacter.character.hp, 0f);
		shield = Mathf.Max(m_BattleCharacter.character.shield, 0f);
	}

	// The stats displayed, using preview values when in preview
	protected virtual void GetDisplayValues(out float maxHealth, out float health, out float shield) {
		// During preview the raw character values are shown, while the m_ fields keep the animated
		// pre-preview values, so the gap between them becomes the highlighted preview segment.
		if (m_BattleCharacter.character.InPreview()) {
			maxHealth = m_BattleCharacter.character.maxHP;
			health = m_BattleCharacter.character.hp;
			shield = m_BattleCharacter.character.GetShieldPreview();
		} else {
			maxHealth = m_MaxHealth;
			health = m_Health;
			shield = m_Shield;
		}
	}

	// Compute stat changes that are yet to occur in battle
	protected virtual void QueueValueUpdates() {
		if (m_BattleCharacter == null) {
			Debug.LogError("DMHealthBar.UpdateValues: Trying to update values on a null battle character.", null);
			return;
		}

		if (m_BattleCharacter.character == null) {
			Debug.LogError("DMHealthBar.UpdateValues: Null character on battle character " + m_BattleCharacter.name + ".", m_BattleCharacter);
			return;
		}

		// m_InPreview still holds last frame's state here, so a redraw is flagged both on entering
		// and on leaving preview. Nothing is queued during preview.
		m_DisplayUpdateNeeded = m_InPreview || m_BattleCharacter.character.InPreview();
		m_InPreview = m_BattleCharacter.character.InPreview();

		if (!m_InPreview) {
			// Get initial values
			float lastMaxHealth		= m_MaxHealthUpdates.Count > 0 	? m_MaxHealthUpdates[m_MaxHealthUpdates.Count - 1]	: m_MaxHealth;
			float lastHealth		= m_HealthUpdates.Count > 0 	? m_HealthUpdates[m_HealthUpdates.Count - 1] 		: m_Health;
			float lastShield		= m_ShieldUpdates.Count > 0 	? m_ShieldUpdates[m_ShieldUpdates.Count - 1] 		: m_Shield;

			// Get ending values
			float finalMaxHealth;
			float finalHealth;
			float finalShield;
			GetCurrentValues(out finalMaxHealth, out finalHealth, out finalShield);

			// Queue stat changes
			if (!Util.Approximately(finalShield, lastShield)) {
				m_ShieldUpdates.Add(finalShield);
				m_ValueUpdates.Add(ValueUpdate.Shield);
			}

			// A health entry always follows a max health entry, even when health is unchanged,
			// because LerpValues consumes the two as a pair.
			if (!Util.Approximately(finalMaxHealth, lastMaxHealth)) {
				m_MaxHealthUpdates.Add(finalMaxHealth);
				m_ValueUpdates.Add(ValueUpdate.MaxHealth);

				m_HealthUpdates.Add(finalHealth);
				m_ValueUpdates.Add(ValueUpdate.Health);
			} else if (!Util.Approximately(finalHealth, lastHealth)) {
				m_HealthUpdates.Add(finalHealth);
				m_ValueUpdates.Add(ValueUpdate.Health);
			}
		}
	}

	// Modify the fill to be an absolute range
	protected void PositionAndFillBar(Image bar, float fromAmount, float toAmount) {
		// Clamp range appropriately to avoid floating point precision issues
		fromAmount = Mathf.Clamp01(fromAmount + Util.SUPER_LOW_PRECISION_EPSILON);
		toAmount = Mathf.Clamp01(toAmount - Util.SUPER_LOW_PRECISION_EPSILON);

		bar.gameObject.SetActive(true);
		// The fill covers the width of the range and the bar is shifted by fromAmount of its
		// width. Example: 0.25 to 0.5 on a 200-wide bar gives x = 50 and fill 0.25.
		bar.fillAmount = Mathf.Clamp01(toAmount - fromAmount);

		RectTransform barTransform = bar.GetComponent<RectTransform>();
		barTransform.anchoredPosition = new Vector2(Mathf.Clamp01(fromAmount) * barTransform.sizeDelta.x, barTransform.anchoredPosition.y);
	}

	// Update bar fills
	protected virtual void UpdateBars(float displayMaxHealth, float displayHealth, float displayShield) {
		// All bar positions are fractions of the displayed max health.
		float fillStart = 0f;
		float fillEnd = displayHealth / displayMaxHealth;

		float barShieldStart = 0f;
		float barShieldEnd = displayShield / displayMaxHealth;

		float barHealthStart = displayHealth / displayMaxHealth;
		// m_Health is the animated value, so the damage segment runs from the previewed health up
		// to it. Example: max 100, animated 80, preview 50 gives the main fill 0–0.5 and the
		// damage bar 0.5–0.8.
		float barHealthEnd = m_Health / displayMaxHealth;

		// The heal segment starts after the shield or the animated health, whichever ends later.
		float barHealStart = Mathf.Max(barShieldEnd, m_Health / displayMaxHealth);
		float barHealEnd = displayHealth / displayMaxHealth;

		// With a shield shown, the shield bar starts at 0, the damage range tracks the shield
		// change, and the main fill starts after the damage range or the shield.
		if (m_IsShieldPreview) {
			barHealthStart = displayShield / displayMaxHealth;
			barHealthEnd = m_Shield / displayMaxHealth;
			fillStart = m_IsDamagePreview ? barHealthEnd : barShieldEnd;
			PositionAndFillBar(m_ShieldBar, barShieldStart, barShieldEnd);
		} else {
			m_ShieldBar.gameObject.SetActive(false);
		}

		if (m_IsDamagePreview) {
			fillEnd = m_IsShieldPreview ? fillEnd : barHealthStart;
			PositionAndFillBar(m_DamageBar, barHealthStart, barHealthEnd);
			PositionAndFillBar(m_GlowBar, barHealthStart, barHealthEnd);
			// The glow bar overlays the same range and is recolored while keeping its current
			// alpha.
			m_GlowBar.SetBaseColor(Util.NewColor(m_DamageGlowColour, m_GlowBar.color.a));
			m_HealBar.gameObject.SetActive(false);
		} else if (m_IsHealPreview) {
			PositionAndFillBar(m_HealBar, barHealStart, barHealEnd);
			PositionAndFillBar(m_GlowBar, barHealStart, barHealEnd);
			m_GlowBar.SetBaseColor(Util.NewColor(m_HealGlowColour, m_GlowBar.color.a));
			m_DamageBar.gameObject.SetActive(false);
		} else {
			m_DamageBar.gameObject.SetActive(false);
			m_HealBar.gameObject.SetActive(false);
			m_GlowBar.gameObject.SetActive(false);
		}

		PositionAndFillBar(m_HealthBar, fillStart, fillEnd);
	}

	// Update text fills
	protected virtual void UpdateText(float displayMaxHealth, float displayHealth, float displayShield) {
		// These are string.Format placeholders; the previews wrap them in color tags.
		string healthLabel = "{0}";
		string maxHealthLabel = "{1}";

		if (m_IsMaxHealthReducedPreview) {
			maxHealthLabel = Str.Build("<color=", ColorConstants.negativeStatTextRedHex, ">{1}</color>");
		} else if (m_IsMaxHealthIncreasedPreview) {
			maxHealthLabel = Str.Build("<color=", ColorConstants.positiveStatTextGreenHex, ">{1}</color>");
		}

		if (m_IsDamagePreview) {
			healthLabel = Str.Build("<color=", ColorConstants.negativeStatTextRedHex, ">{0}</color>");
		} else if (m_IsHealPreview) {
			healthLabel = Str.Build("<color=", ColorConstants.positiveStatTextGreenHex, ">{0}</color>");
		} else if (m_IsShieldPreview) {
			healthLabel = Str.Build("<color=", ColorConstants.shieldStatTextBlueHex, ">{0}</color>");
		}

		// Assign values
		if (m_HealthText != null) {
			// A revive-blocked preview replaces the numbers with upper-cased localized text.
			if (m_BattleCharacter.character.IsRevivedBlockedPreview()) {
				m_HealthText.AssignText(I2.Loc.ScriptLocalization.TXT_SCRIPTS_ReviveBlocked.ToUpper());
			} else {
				// Health plus shield is shown, rounded up after a small epsilon so float noise
				// does not add one. Example: 80.00001 shows as 80.
				m_HealthText.AssignText(
					string.Format(Str.Build(healthLabel, "/", maxHealthLabel),
					GameUtil.FormatNumber(Mathf.CeilToInt(displayHealth + displayShield - Util.LOW_PRECISION_EPSILON)),
					GameUtil.FormatNumber(Mathf.CeilToInt(displayMaxHealth - Util.EPSILON))));
			}
		}
	}

	// Set values to their base values (without external updates queued)
	private void InitializeValues() {
		// The out parameters write straight into the animated fields.
		GetCurrentValues(out m_MaxHealth, out m_Health, out m_Shield);
		m_ValueUpdate = ValueUpdate.None;
	}

	// Clear all stat changes that were queued
	private void ClearValueUpdates() {
		m_MaxHealthUpdates.Clear();
		m_HealthUpdates.Clear();
		m_ShieldUpdates.Clear();
		m_ValueUpdates.Clear();
	}

	// Interpolate a value between values given
	private void LerpValues() {
		if (m_ValueUpdate != ValueUpdate.None) {
			m_DisplayUpdateNeeded = true;
			m_LerpTimer = m_LerpTimer + Time.deltaTime;

			float amount = Mathf.Clamp01(m_LerpTimer / m_LerpDuration);
			float value = Mathf.Lerp(m_FromValue, m_ToValue, m_LerpCurve.Evaluate(amount));

			if (m_ValueUpdate == ValueUpdate.MaxHealth) {
				// Max health and health move together on the same curve and duration.
				m_MaxHealth = Mathf.Lerp(m_FromMaxHealth, m_ToMaxHealth, m_LerpCurve.Evaluate(amount));
				m_Health = value;
			} else if (m_ValueUpdate == ValueUpdate.Health) {
				m_Health = value;
			} else if (m_ValueUpdate == ValueUpdate.Shield) {
				m_Shield = value;
			}

			// The frame that passes the duration has already applied the curve at amount 1, so the
			// exact target is set before the change ends.
			if (m_LerpTimer > m_LerpDuration) {
				m_ValueUpdate = ValueUpdate.None;
			}
		}

		// The next queued change starts in the same frame the previous one finished.
		if (m_ValueUpdates.Count > 0 && m_ValueUpdate == ValueUpdate.None) {
			m_ValueUpdate = m_ValueUpdates[0];
			m_ValueUpdates.RemoveAt(0);

			if (m_ValueUpdate == ValueUpdate.MaxHealth) {
				m_FromMaxHealth = m_MaxHealth;
				m_ToMaxHealth = m_MaxHealthUpdates[0];
				m_MaxHealthUpdates.RemoveAt(0);

				// The paired health entry is consumed here so the Health branch below does not
				// take a second one.
				if (m_ValueUpdates.Count > 0 && m_ValueUpdates[0] == ValueUpdate.Health) {
					m_ValueUpdates.RemoveAt(0);

					m_FromValue = m_Health;
					m_ToValue = m_HealthUpdates[0];
					m_HealthUpdates.RemoveAt(0);
				} else {
					Debug.LogError("DMHealthBar.LerpValues: Max health update did not have a paired health update.", null);
				}
			}

			if (m_ValueUpdate == ValueUpdate.Health) {
				m_FromValue = m_Health;
				m_ToValue = m_HealthUpdates[0];
				m_HealthUpdates.RemoveAt(0);
			}

			if (m_ValueUpdate == ValueUpdate.Shield) {
				m_FromValue = m_Shield;
				m_ToValue = m_ShieldUpdates[0];
				m_ShieldUpdates.RemoveAt(0);
			}

			// Duration scales with the change as a fraction of the current max health, capped at
			// one second. Example: 30 damage on 100 max gives 0.3 s.
			m_LerpDuration = Mathf.Min(Mathf.Abs(m_ToValue - m_FromValue) / m_MaxHealth / LERP_RATE, MAX_LERP_DURATION);
			m_LerpTimer = 0f;
		}
	}

	// Update the bars and text to reflect new input
	private void UpdateDisplay() {
		float displayMaxHealth;
		float displayHealth;
		float displayShield;

		GetDisplayValues(out displayMaxHealth, out displayHealth, out displayShield);

		// Outside preview the display values equal the fields, so only the shield flag can be set,
		// whenever shield is nonzero.
		m_IsMaxHealthReducedPreview = displayMaxHealth < (m_MaxHealth - Util.LOW_PRECISION_EPSILON);
		m_IsMaxHealthIncreasedPreview = displayMaxHealth > (m_MaxHealth + Util.LOW_PRECISION_EPSILON);
		m_IsDamagePreview = displayHealth + displayShield < (m_Health + m_Shield - Util.LOW_PRECISION_EPSILON);
		m_IsHealPreview = displayHealth > (m_Health + Util.LOW_PRECISION_EPSILON);
		m_IsShieldPreview = !Character.IsStatValueZero(displayShield);

		UpdateBars(displayMaxHealth, displayHealth, displayShield);
		UpdateText(displayMaxHealth, displayHealth, displayShield);
	}

	private void OnEnable() {
		if (m_BattleCharacter != null) {
			// Update does not run while disabled, so changes made then are queued here.
			QueueValueUpdates();
		}
	}

	private void Update() {
		if (m_BattleCharacter == null) {
			return;
		}

		// Check if value update is needed
		if (m_BattleCharacter.IsValueUpdateRequired()) {
			QueueValueUpdates();
		}

		// Update bar values
		LerpValues();

		// Update display
		if (m_DisplayUpdateNeeded) {
			m_DisplayUpdateNeeded = false;

			if (m_BattleCharacter != null) {
				UpdateDisplay();
			}
		}
	}

	/// <summary>
	/// The fraction of max health animated per second.
	/// </summary>
	private static readonly float LERP_RATE			= 1f;
	private static readonly float MAX_LERP_DURATION	= 1f;
}
