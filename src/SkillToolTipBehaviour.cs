using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;

/// <summary>
/// This handles the tooltip box that appears above the skill toolbar as well as
/// the tooltips that appear near a character portrait with an effect that's applied to them
/// </summary>
public class SkillToolTipBehaviour : MonoBehaviour 
{
	public delegate void TooltipTapped();
	public event TooltipTapped onTooltipTapped;
	
	public Text skillNameText;
	public Text skillDescriptionText;
	public Text skillCooldownText;
	public SpriteSwapper iconCircle;
	public SpriteSwapper icon;
	public float bloopDuration = 0.2f;
	public float bloopOvershoot = 1.1f;
    public Ease bloopEase = Ease.OutBack;
    public RectTransform boxTransform;
	public Color m_PositiveColor;
	public Color m_NegativeColor;

	private CanvasGroup canvasGroup;
	private float leftPadding;

	public void Awake()
	{
		canvasGroup = boxTransform.GetComponent<CanvasGroup>();
		leftPadding = boxTransform.offsetMin.x;
	}

	public void OnPointerDown()
	{
		onTooltipTapped();
	}

	/// <summary>
	/// The box is clamped only on the left, so its left edge never passes the padding read in
	/// Awake; with a 200 wide box and padding 10, any x below 110 becomes 110.
	/// </summary>
	public void ShowSkill(Skill skill, float x)
	{
		boxTransform.gameObject.SetActive(true);

		float boxX = x;
		if ( boxX < leftPadding + (boxTransform.sizeDelta.x / 2f) ) {
			boxX = leftPadding + (boxTransform.sizeDelta.x / 2f);
		}
		boxTransform.anchoredPosition = new Vector2(boxX, boxTransform.anchoredPosition.y);
		skillNameText.text = skill.localizedDisplayName.ToUpper();
		skillDescriptionText.text = skill.localizedDescription;
		
		// A steal-token effect rewrites the description, so it replaces the plain localized text
		// set just above.
		if ( skill.staticEffectsWithSequences.Any( e => e.type == EffectType.StealToken ) ) {
			skillDescriptionText.text = StealTokenEffect.AlterSkillDescription( skill, skill.localizedDescription );
		}

		// A cooldown of zero or less hides the cooldown line rather than showing zero turns.
		if (skill.cooldown > 0) {
			skillCooldownText.gameObject.SetActive(true);
			LocUtil.LocalizeAndAssignText(skillCooldownText, "TXT_SCRIPTS_Skills_CooldownTurns", skill.cooldown);
		} else {
			skillCooldownText.gameObject.SetActive(false);
		}
		
		canvasGroup.DOKill();
		canvasGroup.alpha = 1f;
        // This works far better than the Tween + Bounce easing
        // The problem with the tween is that it actually pushes the dexcription text
        // to the middle before starting animating the scale because the animation
        // isn't pure scale, it animates the size of the background to be bigger
        // this is a cleaner looking solution.
        boxTransform.DOKill(true);
        Vector3 origScale = boxTransform.localScale;
        // Shrinks to a quarter and tweens back to the stored scale; a tween still running
        // from an earlier show is completed first, so the stored scale is the full one.
        boxTransform.localScale *= 0.25f;
        boxTransform.DOScale(origScale, bloopDuration).SetEase(bloopEase, bloopOvershoot);
	}
	
	/// <summary>
	/// Positions the box over a portrait and fills it from an effect; the effect's caster,
	/// character and source skill must be set, since they are read without null checks.
	/// </summary>
	public void ShowEffect(Effect effect, RectTransform sourceRT)
	{
		string effectName = effect.effectType.localizedDisplayName.ToUpper();
		skillNameText.text = effectName.Replace("{0}", effect.property);

		string effectDescription = effect.effectType.localizedDescription;
		// Effects from the active pet's passive skill get the pet's name prefixed to the
		// description.
		if (effect.caster.character.activePet != null && effect.sourceSkill.id == effect.caster.character.activePet.passiveSkill.id)
		{
			effectDescription = effect.caster.character.activePet.localizedName + " - " + effectDescription;
		}
		
		if (effect.type == EffectType.Buff || effect.type == EffectType.Debuff)
		{
			// Only buff and debuff types are cast here, so any effect of those types must be a
			// StatChangeEffect or the cast throws.
			StatChangeEffect statChangeEffect = (StatChangeEffect)effect;
			// The fraction is shown as an unsigned percent with one optional decimal: -0.125
			// becomes "12.5".
			effectDescription = effectDescription.Replace("{0}", Mathf.Abs(statChangeEffect.fraction * 100).ToString("0.#"));
		}

		skillDescriptionText.text = effectDescription;
		if (effect.isPermanent)
		{
			LocUtil.LocalizeAndAssignText(skillCooldownText, "TXT_SCRIPTS_Skills_Passive", effect.duration);
		}
		else
		{
			LocUtil.LocalizeAndAssignText(skillCooldownText, "TXT_SCRIPTS_Skills_DurationTurns", effect.duration);
		}

		boxTransform.gameObject.SetActive(true);
		
		Vector2 anchor = SwitchToRectTransform(sourceRT, this.GetComponent<RectTransform>());
		// Lifts the box 35 units above the converted portrait point.
		anchor.y += 35f;

		float boxX = anchor.x;

		boxTransform.anchoredPosition = new Vector2(boxX, anchor.y);

		if (iconCircle != null && icon != null)
		{
			iconCircle.gameObject.SetActive(true);
			icon.SetSprite(effect.effectType.iconImage);
            iconCircle.myImg.color = effect.effectType.isBeneficial ? m_PositiveColor : m_NegativeColor;
		}

		// The canvas group is looked up again from the parent, replacing the one cached in Awake,
		// so later fades act on this group.
		canvasGroup.DOKill();
		canvasGroup = boxTransform.GetComponentInParent<CanvasGroup>();
		canvasGroup.alpha = 1f;

        // This double scales because we're not using tween means of changing scale (and looking bouncey)
        boxTransform.DOKill(true);
        Vector3 origScale = boxTransform.localScale;
        boxTransform.localScale *= 0.25f;
        // Runs on unscaled time so the tooltip still animates when the time scale is zero.
        boxTransform.DOScale(origScale, bloopDuration).SetEase(bloopEase, bloopOvershoot).SetUpdate(true);
	}
	
	/// <summary>
	/// Converts the pivot position of one rect into the local space of another, passing a null
	/// camera, which suits only screen-space overlay canvases.
	/// </summary>
	public static Vector2 SwitchToRectTransform(RectTransform from, RectTransform to)
	{
        Vector2 localPoint;
		var fromPivotDerivedOffset = new Vector2(from.rect.width * from.pivot.x + from.rect.xMin, from.rect.height * from.pivot.y + from.rect.yMin);
		var screenP = RectTransformUtility.WorldToScreenPoint(null, from.position);
		screenP += fromPivotDerivedOffset;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(to, screenP, null, out localPoint);
		var toPivotDerivedOffset = new Vector2(to.rect.width * to.pivot.x + to.rect.xMin, to.rect.height * to.pivot.y + to.rect.yMin);
		return localPoint - toPivotDerivedOffset;
	}

	public void FadeOut()
	{
        // Runs on unscaled time; the box is deactivated only when the fade completes.
        Tween t = canvasGroup.DOFade(0, 0.15f).SetUpdate(true);
        t.OnComplete( () => { boxTransform.gameObject.SetActive(false); } );
	}
	
	void OnEnable()
	{
        boxTransform.gameObject.SetActive(true);
	}
	
	void OnDisable()
	{
        boxTransform.gameObject.SetActive(false);
	}
}
