using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A character's health bar: the bar images, their glow colours, the values it shows and the
// queue of changes it animates one after another.
public partial class DMHealthBar
{
	protected enum ValueUpdate
	{
		None,
		MaxHealth,
		Health,
		Shield
	}

	public Image m_HealthBar;
	public Image m_ShieldBar;
	public Image m_DamageBar;
	public Image m_HealBar;
	public Image m_GlowBar;
	public Color m_DamageGlowColour;
	public Color m_HealGlowColour;
	public Text m_HealthText;
	public SpriteSwapper m_BossIcon;
	public AnimationCurve m_LerpCurve;

	protected BattleCharacter m_BattleCharacter;

	// What is shown
	protected float m_MaxHealth;
	protected float m_Health;
	protected float m_Shield;

	// Previews
	protected bool m_InPreview;
	protected bool m_DisplayUpdateNeeded;
	protected bool m_IsDamagePreview;
	protected bool m_IsHealPreview;
	protected bool m_IsShieldPreview;
	protected bool m_IsMaxHealthReducedPreview;
	protected bool m_IsMaxHealthIncreasedPreview;

	// The changes still to animate
	protected List<ValueUpdate> m_ValueUpdates = new List<ValueUpdate>();
	protected List<float> m_MaxHealthUpdates = new List<float>();
	protected List<float> m_HealthUpdates = new List<float>();
	protected List<float> m_ShieldUpdates = new List<float>();
	protected ValueUpdate m_ValueUpdate = ValueUpdate.None;
	protected float m_FromValue;
	protected float m_ToValue;
	protected float m_FromMaxHealth;
	protected float m_ToMaxHealth;
	protected float m_LerpTimer;
	protected float m_LerpDuration;
}
