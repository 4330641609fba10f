/*
 * Builds the generic reward tile: an icon, a quantity label, optional backgrounds, a bonus banner
 * and a tooltip. Setup and SetupCurrency fill an existing tile. The static Instantiate helpers
 * load the tile from Resources, fill it for an item, an amount range, a bare sprite, a currency or
 * a pet, and return it. Animate starts a pop-in that Update plays each frame: the tile shrinks
 * from three times its size to normal along the given curve while the tint fades in, and the hit
 * effect turns on at the end. Most paths share the same background handling.
 */
using DB;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_GenericItem : MonoBehaviour
{
	public void Setup(GSItem item, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false)
	{
		// Tries the sprite named for the item's ID first; if that leaves no sprite, the item's own
		// img is used.
		this.m_Img.SetSprite(ItemDB.LoadSpriteImageName(item.ID, false), false);
		if (this.m_Img.myImg.sprite == null)
		{
			this.m_Img.SetSprite(item.img, false);
		}
		// The background is hidden only when showBackground is false and the image is assigned.
		if (!showBackground && this.m_BackgroundImage != null)
		{
			this.m_BackgroundImage.enabled = false;
		}
		// With useAlternateBG, the alternate background replaces the normal one. Otherwise the
		// alternate is turned off, and the normal one keeps whatever the showBackground check
		// left.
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
		// Equal bounds show a single count, so 3 and 3 give "x3". Different bounds show a range,
		// so 2 and 5 give "2-5" with no x.
		if (minAmount == maxAmount)
		{
			this.m_TxtQuantity.text = "x" + minAmount.ToString();
		}
		else
		{
			this.m_TxtQuantity.text = minAmount + "-" + maxAmount;
		}
		// Setup never shows a bonus, so any banner left from earlier use is hidden.
		this.SetBonusActive(false, null);
		TooltipButton tooltipButton = base.GetComponentInChildren<TooltipButton>();
		if (tooltipButton != null)
		{
			// The tooltip is set only when the tile has a TooltipButton child.
			tooltipButton.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img, null);
		}
	}

	public void SetupCurrency(int currID, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false)
	{
		TooltipButton tooltipButton = base.GetComponentInChildren<TooltipButton>();
		if (tooltipButton != null)
		{
			// Currency tooltips are named by id, so currID 2 gives "currency 2".
			tooltipButton.SetTooltip("currency " + currID);
		}
		// Only ids 1, 2 and 42 have icons; any other id logs an error and leaves the sprite
		// unchanged.
		switch (currID)
		{
		case 1:
			this.m_Img.SetSprite("UI_Eco_Crowns", false);
			break;
		case 2:
			this.m_Img.SetSprite("UI_Eco_Coin", false);
			break;
		default:
			if (currID == 42)
			{
				this.m_Img.SetSprite("UI_Eco_DaveCoin", false);
			}
			else
			{
				Debug.LogError("[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + currID, null);
			}
			break;
		}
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
		if (minAmount == maxAmount)
		{
			this.m_TxtQuantity.text = "x" + minAmount.ToString();
		}
		else
		{
			this.m_TxtQuantity.text = minAmount + "-" + maxAmount;
		}
		this.SetBonusActive(false, null);
	}

	/// <summary>
	/// Returns null without instantiating when the item ID is unknown, so callers must check the
	/// result.
	/// </summary>
	public static listItem_GenericItem InstantiateAsItem(int itemID, int amount, bool showBackground = true, bool useAlternateBG = false, int bonusAmount = 0)
	{
		GSItem item = ItemDB.GetItem(itemID);
		if (item == null)
		{
			return null;
		}
		listItem_GenericItem listItem = UnityEngine.Object.Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
		listItem.m_Img.SetSprite(ItemDB.LoadSpriteImageName(itemID, false), false);
		if (listItem.m_Img.myImg.sprite == null)
		{
			listItem.m_Img.SetSprite(ItemDB.GetItem(itemID).img, false);
		}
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
		// bonusAmount counts as part of amount: the label shows the base part and the banner shows
		// the extra. For example, amount 10 with bonus 3 reads "x7" and "+3".
		listItem.m_TxtQuantity.text = Core.Str.Build("x", (amount - bonusAmount).ToString());
		listItem.SetBonusActive(bonusAmount > 0, Core.Str.Build("+", bonusAmount.ToString()));
		TooltipButton tooltipButton = listItem.GetComponentInChildren<TooltipButton>();
		if (tooltipButton != null)
		{
			tooltipButton.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img, null);
		}
		return listItem;
	}

	/// <summary>
	/// In this overload the label always reads "min-max", even when both bounds are equal, and only
	/// the ID's sprite is used.
	/// </summary>
	public static listItem_GenericItem InstantiateAsItem(int itemID, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false)
	{
		GSItem item = ItemDB.GetItem(itemID);
		if (item == null)
		{
			return null;
		}
		listItem_GenericItem listItem = UnityEngine.Object.Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
		listItem.m_Img.SetSprite(ItemDB.LoadSpriteImageName(itemID, false), false);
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
		listItem.m_TxtQuantity.text = minAmount + "-" + maxAmount;
		listItem.SetBonusActive(false, null);
		TooltipButton tooltipButton = listItem.GetComponentInChildren<TooltipButton>();
		if (tooltipButton != null)
		{
			tooltipButton.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img, null);
		}
		return listItem;
	}

	/// <summary>
	/// A quantity of 0 or below, including the default -1, leaves the label as the prefab has it.
	/// </summary>
	public static listItem_GenericItem InstantiateWithSprite(string spritePath, bool showBackground = true, bool useAlternateBG = false, int quantity = -1)
	{
		listItem_GenericItem listItem = UnityEngine.Object.Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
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
		if (quantity > 0)
		{
			listItem.m_TxtQuantity.text = quantity.ToString();
		}
		listItem.SetBonusActive(false, null);
		return listItem;
	}

	/// <summary>
	/// With showCurrencyAmount false, the label is blanked and no bonus is shown. Otherwise the
	/// amount splits as in the item overload, so 100 with bonus 20 gives "x80" and "+20".
	/// </summary>
	public static listItem_GenericItem InstantiateAsCurrency(int currID, int amount, bool showBackground = true, bool showCurrencyAmount = true, bool useAlternateBG = false, int bonusAmount = 0)
	{
		listItem_GenericItem listItem = UnityEngine.Object.Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
		TooltipButton tooltipButton = listItem.GetComponentInChildren<TooltipButton>();
		if (tooltipButton != null)
		{
			tooltipButton.SetTooltip("currency " + currID);
		}
		switch (currID)
		{
		case 1:
			listItem.m_Img.SetSprite("UI_Eco_Crowns", false);
			break;
		case 2:
			listItem.m_Img.SetSprite("UI_Eco_Coin", false);
			break;
		default:
			if (currID == 42)
			{
				listItem.m_Img.SetSprite("UI_Eco_DaveCoin", false);
			}
			else
			{
				Debug.LogError("[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + currID, null);
			}
			break;
		}
		if (showCurrencyAmount)
		{
			listItem.m_TxtQuantity.text = Core.Str.Build("x", (amount - bonusAmount).ToString());
			listItem.SetBonusActive(bonusAmount > 0, Core.Str.Build("+", bonusAmount.ToString()));
		}
		else
		{
			listItem.m_TxtQuantity.text = string.Empty;
			listItem.SetBonusActive(false, null);
		}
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
		return listItem;
	}

	/// <summary>
	/// The label shows the pet's rarity in upper case and in its rarity colour. The tooltip uses
	/// the pet's name and image with the item's description, and is set only if the pet's item ID
	/// is known. This method has no showBackground parameter.
	/// </summary>
	public static listItem_GenericItem InstantiateAsPet(Pet pet, bool useAlternateBG = false)
	{
		listItem_GenericItem listItem = UnityEngine.Object.Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
		listItem.m_Img.SetSprite(pet.image, false);
		listItem.m_TxtQuantity.text = pet.localizedRarity.ToUpper();
		listItem.m_TxtQuantity.color = pet.rarityColor;
		listItem.SetBonusActive(false, null);
		GSItem item = ItemDB.GetItem(pet.itemID);
		if (item != null)
		{
			TooltipButton tooltipButton = listItem.GetComponentInChildren<TooltipButton>();
			if (tooltipButton != null)
			{
				tooltipButton.SetCustomTooltipWithImage(pet.localizedName, item.localizedDisplayDescription, pet.image, null);
			}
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
		return listItem;
	}

	/// <summary>
	/// Same steps as InstantiateAsPet, reading the fields of a GSPet.
	/// </summary>
	public static listItem_GenericItem InstantiateAsGSPet(GSPet pet, bool useAlternateBG = false)
	{
		listItem_GenericItem listItem = UnityEngine.Object.Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
		listItem.m_Img.SetSprite(pet.image, false);
		listItem.m_TxtQuantity.text = pet.localizedRarity.ToUpper();
		listItem.m_TxtQuantity.color = pet.rarityColor;
		listItem.SetBonusActive(false, null);
		GSItem item = ItemDB.GetItem(pet.itemID);
		if (item != null)
		{
			TooltipButton tooltipButton = listItem.GetComponentInChildren<TooltipButton>();
			if (tooltipButton != null)
			{
				tooltipButton.SetCustomTooltipWithImage(pet.localizedName, item.localizedDisplayDescription, pet.image, null);
			}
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
		return listItem;
	}

	/// <summary>
	/// Does nothing if the transform has no listItem_GenericItem. Calling it on a tile
	/// mid-animation resets the timer and starts the animation over.
	/// </summary>
	public static void Animate(Transform transform, AnimationCurve animationCurve)
	{
		listItem_GenericItem listItem = transform.GetComponent<listItem_GenericItem>();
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
		// The curve input runs from 0 to 1 over TOTAL_ANIMATION_DURATION (0.3 s), so 0.15 s
		// elapsed evaluates at 0.5.
		float t = this.m_AnimationCurve.Evaluate(this.m_Timer / listItem_GenericItem.TOTAL_ANIMATION_DURATION);
		// LerpUnclamped maps a curve value of 0 to scale 3 and 1 to scale 1; curve values above 1
		// shrink the tile below normal size.
		base.transform.localScale = Vector3.LerpUnclamped(Vector3.one * 3f, Vector3.one, t);
		// Alpha reaches full after ALPHA_ANIMATION_DURATION (0.05 s), long before the scale
		// settles.
		this.m_Tint.SetAlpha(Mathf.Clamp01(this.m_Timer / listItem_GenericItem.ALPHA_ANIMATION_DURATION));
		// Once time passes 0.3 s, scale and alpha are snapped to their exact end values, because
		// the last frame rarely lands on 0.3 s. The hit effect is then shown once and the
		// animation stops.
		if (this.m_Timer > listItem_GenericItem.TOTAL_ANIMATION_DURATION)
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

	/// <summary>
	/// The banner follows active directly. The text shows only when active is true and bonusText is
	/// non-empty, so a bonus without text shows the banner alone.
	/// </summary>
	private void SetBonusActive(bool active, string bonusText = null)
	{
		if (this.m_BonusBanner != null)
		{
			this.m_BonusBanner.SetActive(active);
		}
		if (this.m_BonusQuantityText != null)
		{
			this.m_BonusQuantityText.gameObject.SetActive(active && !Core.Str.IsEmpty(bonusText));
			if (active && !Core.Str.IsEmpty(bonusText))
			{
				LocUtil.AssignText(this.m_BonusQuantityText, bonusText);
			}
		}
	}

	private static readonly float ANIMATION_WAIT_TIME = 0.075f;

	private static readonly float TOTAL_ANIMATION_DURATION = 0.3f;

	private static readonly float ALPHA_ANIMATION_DURATION = 0.05f;

	public Text m_TxtQuantity;
}
