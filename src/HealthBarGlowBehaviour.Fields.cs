using UnityEngine;
using UnityEngine.UI;

// The glow over the part of a health bar that was just healed or lost.
public partial class HealthBarGlowBehaviour
{
	public RectTransform container;
	public RectTransform bounds;
	public Image healGlowImage;
	public Image damageGlowImage;
	public Image iconGlowImage;

	private CanvasGroup canvasGroup;
	private float healAmount;
	private float damageAmount;
}
