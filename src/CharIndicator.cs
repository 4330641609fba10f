/*
 * Switches a character's targeting reticle among seven indicator objects and records which kind is
 * shown. Each public Show method hands its object to ShowReticle, which activates only that object
 * and turns the child particle systems by half a turn when flipped. OnEnable reads the recorded
 * kind to decide whether to pulse.
 */
using UnityEngine;

public partial class CharIndicator : MonoBehaviour
{
	public void ShowCharacterUnselected(bool flipped)
	{
		ShowReticle(m_CharacterUnselected, flipped);
		currentReticle = ReticleShown.CharacterUnselected;
	}

	public void ShowEnemySelected(bool flipped)
	{
		ShowReticle(m_EnemySelected, flipped);
		currentReticle = ReticleShown.EnemySelected;
	}

	public void ShowEnemyUnselected(bool flipped)
	{
		ShowReticle(m_EnemyUnselected, flipped);
		// The enemy and hero unselected variants both record CharacterUnselected rather than a
		// kind of their own.
		currentReticle = ReticleShown.CharacterUnselected;
	}

	public void ShowEnemyTurn(bool flipped)
	{
		ShowReticle(m_EnemyTurn, flipped);
		currentReticle = ReticleShown.EnemyTurn;
	}

	public void ShowHeroSelected(bool flipped)
	{
		ShowReticle(m_HeroSelected, flipped);
		currentReticle = ReticleShown.HeroSelected;
	}

	public void ShowHeroUnselected(bool flipped)
	{
		ShowReticle(m_HeroUnselected, flipped);
		currentReticle = ReticleShown.CharacterUnselected;
	}

	public void ShowHeroTurn(bool flipped)
	{
		ShowReticle(m_HeroTurn, flipped);
		currentReticle = ReticleShown.HeroTurn;
	}

	private void ShowReticle(GameObject reticle, bool flipped)
	{
		// The array is built on first use from the serialized fields, so a field reassigned after
		// that point is not picked up.
		if (m_Indicators == null)
		{ m_Indicators = new GameObject[] { m_CharacterUnselected, m_EnemySelected, m_EnemyUnselected, m_EnemyTurn, m_HeroSelected, m_HeroUnselected, m_HeroTurn }; }
		// Flipped gives a start rotation of PI radians (half a turn); otherwise 0.
		SetRotation(flipped ? Mathf.PI : 0);
		// look through all the indicators and make sure only ours is active.
		foreach (GameObject indicator in m_Indicators)
		{
			indicator.SetActive(indicator == reticle);
		}
	}

	public void SetRotation(float radians)
	{
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
		{
			ps.startRotation = radians;
		}
	}

	private void OnEnable()
	{
		// Every reticle kind except the enemy turn pulses when the object is re-enabled.
		if (currentReticle != ReticleShown.EnemyTurn)
		{
			animator.SetTrigger("Pulse");
		}
	}
}
