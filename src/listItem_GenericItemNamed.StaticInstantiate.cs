/*
 * A named variant of the generic tile whose label holds either a quantity or a localized name.
 * Setup fills an existing tile for an item and amount range. InstantiateWithSpriteAndName loads
 * the named prefab from Resources and gives it a sprite and a name. Animate and Update play the
 * same pop-in as the plain tile: the scale goes from three times to normal along a curve over 0.3
 * s, the tint fades in over 0.05 s, and then the hit effect turns on.
 */
using DB;
using UnityEngine;

public partial class listItem_GenericItemNamed : MonoBehaviour
{
	public void Setup(GSItem item, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false)
	{
		// Prefers the sprite named for the item's ID and falls back to the item's img when that
		// leaves no sprite.
		this.m_Img.SetSprite(ItemDB.LoadSpriteImageName(item.ID, false), false);
		if (this.m_Img.myImg.sprite == null)
		{
			this.m_Img.SetSprite(item.img, false);
		}
		// Background handling matches the plain tile: the background is hidden when showBackground
		// is false and replaced by the alternate when asked.
		if (!showBackground && this.m_BackgroundImage != null)
		{
			this.m_BackgroundImage.enabled = false;
		}
		if (this.m_AlternateBackground != null)
		{
			if (useAlternateBG)
			{
				this.m_AlternateBackground.enabled = true;
				this.m_BackgroundImage.enabled = false;
			}
			else
			{
				this.m_AlternateBackground.enabled = false;
			}
		}
		// Equal bounds give "xN" and different bounds give "min-max"; this tile has no bonus
		// banner to reset.
		if (minAmount == maxAmount)
		{
			this.m_TxtQuantity.text = "x" + minAmount.ToString();
		}
		else
		{
			this.m_TxtQuantity.text = minAmount + "-" + maxAmount;
		}
		TooltipButton tooltipButton = base.GetComponentInChildren<TooltipButton>();
		if (tooltipButton != null)
		{
			tooltipButton.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img, null);
		}
	}

	public static listItem_GenericItemNamed InstantiateWithSpriteAndName(string spritePath, string name, bool showBackground = true, bool useAlternateBG = false)
	{
		listItem_GenericItemNamed listItem = UnityEngine.Object.Instantiate<listItem_GenericItemNamed>(Resources.Load<listItem_GenericItemNamed>(ResourcePaths.LISTITEM_GENERICNAMED_RESOURCES_PATH));
		listItem.m_Img.SetSprite(spritePath, false);
		if (!showBackground && listItem.m_BackgroundImage != null)
		{
			listItem.m_BackgroundImage.enabled = false;
		}
		if (listItem.m_AlternateBackground != null)
		{
			if (useAlternateBG)
			{
				listItem.m_AlternateBackground.enabled = true;
				listItem.m_BackgroundImage.enabled = false;
			}
			else
			{
				listItem.m_AlternateBackground.enabled = false;
			}
		}
		// The label gets the localized form of name rather than a count.
		listItem.m_TxtQuantity.text = LocUtil.Localize(name);
		return listItem;
	}

	public static void Animate(Transform transform, AnimationCurve animationCurve)
	{
		listItem_GenericItemNamed listItem = transform.GetComponent<listItem_GenericItemNamed>();
		if (listItem == null)
		{
			return;
		}
		if (transform.GetComponent<UIButtonBloop>() != null)
		{
			transform.GetComponent<UIButtonBloop>().ignoreOnInstantiateTime = 5f;
		}
		listItem.m_Animating = true;
		listItem.m_Timer = 0f;
		listItem.m_AnimationCurve = animationCurve;
	}

	private void Update()
	{
		if (!this.m_Animating)
		{
			return;
		}
		this.m_Timer += Time.deltaTime;
		float t = this.m_AnimationCurve.Evaluate(this.m_Timer / listItem_GenericItemNamed.TOTAL_ANIMATION_DURATION);
		base.transform.localScale = Vector3.LerpUnclamped(Vector3.one * 3f, Vector3.one, t);
		this.m_Tint.SetAlpha(Mathf.Clamp01(this.m_Timer / listItem_GenericItemNamed.ALPHA_ANIMATION_DURATION));
		// Past 0.3 s, scale and alpha snap to their final values, the hit effect is shown, and
		// updates stop.
		if (this.m_Timer > listItem_GenericItemNamed.TOTAL_ANIMATION_DURATION)
		{
			base.transform.localScale = Vector3.one;
			this.m_Tint.SetAlpha(1f);
			if (this.m_AnimationHitFX != null)
			{
				this.m_AnimationHitFX.SetActive(true);
			}
			this.m_Animating = false;
		}
	}

	private static readonly float ANIMATION_WAIT_TIME = 0.075f;

	private static readonly float TOTAL_ANIMATION_DURATION = 0.3f;

	private static readonly float ALPHA_ANIMATION_DURATION = 0.05f;
}
