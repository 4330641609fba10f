/*
 * A pulsing glow laid over part of a health bar, green for healing and red for damage. It is shown
 * only while either amount is above a small epsilon. Awake starts an endless fade loop and hides
 * the object until SetHeal or SetDamage turns it on.
 */
using UnityEngine;
using DG.Tweening;

public partial class HealthBarGlowBehaviour : MonoBehaviour
{
	public void Awake()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0.0f;

		Sequence sequence = DOTween.Sequence();

		// The fade goes to 0.5 over 0.5s, holds for 0.25s and fades out over 0.5s, forever;
		// SetUpdate(true) lets it ignore Time.timeScale.
		sequence.Append(canvasGroup.DOFade(0.5f, 0.5f));
		sequence.AppendInterval(0.25f);
		sequence.Append(canvasGroup.DOFade(0.0f, 0.5f));

		sequence.SetLoops(-1);
		sequence.SetUpdate(true);

		gameObject.SetActive(false);
	}

	public void SetRange(float lowerBound, float upperBound)
	{
		lowerBound = Mathf.Max(lowerBound, 0.0f);
		upperBound = Mathf.Min(upperBound, 1.0f);

		// Fractions are clamped to 0..1 and turned into edge offsets; for example, 0.2..0.7 on a
		// 200-wide container gives left 40 and right -60.
		bounds.offsetMin = new Vector2(lowerBound * container.rect.width, bounds.offsetMin.y);
		bounds.offsetMax = new Vector2(-1.0f * (1.0f - upperBound) * container.rect.width, bounds.offsetMax.y);
	}

	public void SetHeal(float amount)
	{
		healAmount = amount;

		if (healAmount > Core.Util.LOW_PRECISION_EPSILON)
		{
			healGlowImage.color = new Color(119 / 255f, 255 / 255f, 47 / 255f, 1);
			healGlowImage.gameObject.SetActive(true);
			damageGlowImage.gameObject.SetActive(false);
			iconGlowImage.gameObject.SetActive(false);
		}

		UpdateVisibility();
	}

	public void SetDamage(float amount, bool isDeathblow)
	{
		damageAmount = amount;

		if (damageAmount > Core.Util.LOW_PRECISION_EPSILON)
		{
			damageGlowImage.color = new Color(255 / 255f, 49 / 255f, 49 / 255f, 1);
			healGlowImage.gameObject.SetActive(false);
			damageGlowImage.gameObject.SetActive(true);

			if (isDeathblow)
			{
				// On a deathblow the icon glow takes the red color but is not switched on here, so
				// it keeps its earlier active state.
				iconGlowImage.color = damageGlowImage.color;
			}
			else
			{
				iconGlowImage.gameObject.SetActive(false);
			}
		}

		UpdateVisibility();
	}

	private void UpdateVisibility()
	{
		bool visible = (damageAmount > Core.Util.LOW_PRECISION_EPSILON || healAmount > Core.Util.LOW_PRECISION_EPSILON);
		// The object hides once both amounts drop to the epsilon or below.
		gameObject.SetActive(visible);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
