/*
 * Builds and drives one UI list entry that shows an icon, a quantity label, optional background
 * variants, a bonus banner and a tooltip, for an item, a currency, a pet or a bare sprite. The
 * static factories clone the prefab asset through Instantiate() and configure the new component
 * before returning it. Setup and SetupCurrency apply the same configuration to an instance that
 * already exists. Every setup path calls SetBonusActive, so the banner is shown only when a
 * positive bonus is passed in. Animate arms a per-instance timer and curve, and Update then plays
 * them: the icon scales down from three times its size while the tint fades in, and at the end it
 * snaps to its final state and fires the hit effect.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using DB;

public partial class listItem_GenericItem : MonoBehaviour
{
    /// <summary>
    /// Assigned only by Setup and by the amount-and-bonus InstantiateAsItem overload. The min/max
    /// overload, the currency, sprite and pet paths leave it untouched.
    /// </summary>
    public GSItem Item { get; private set; }
    public static readonly float ANIMATION_WAIT_TIME = 0.075f;
    /// <summary>
    /// Length of the scale animation in seconds. Update divides the elapsed time by it to get the
    /// curve input, and stops once the elapsed time passes it.
    /// </summary>
    private static readonly float TOTAL_ANIMATION_DURATION = 0.3f;
    /// <summary>
    /// The tint alpha reaches 1 after this many seconds, well before the scale ends. For example,
    /// at 0.025 s the alpha is 0.5.
    /// </summary>
    private static readonly float ALPHA_ANIMATION_DURATION = 0.05f;

    public Text m_TxtQuantity;

    /// <summary>
    /// Fills an existing instance from an item. The icon is looked up by item ID first, and the
    /// item's own img is the fallback. The label reads "x5" for a single amount and "3-7" for a
    /// range.
    /// </summary>
    public void Setup(GSItem item, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false)
    {
        Item = item;

        m_Img.SetSprite(ItemDB.LoadSpriteImageName(Item.ID));
        // The ID-based lookup produced no sprite, so the item's img is used instead.
        if (m_Img.myImg.sprite == null)
        {
            m_Img.SetSprite(Item.img);
        }

        // A null background field skips this branch, so the prefab may leave it unassigned.
        if (!showBackground && m_BackgroundImage != null)
            m_BackgroundImage.enabled = false;

        // When the alternate background exists and is requested, it replaces the main one;
        // otherwise it is hidden. Nothing here sets the main background back to enabled, so a
        // disabled state carries over if the instance is set up again.
        if (m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                m_AlternateBackground.enabled = true;
                m_BackgroundImage.enabled = false;
            }
            else
            {
                m_AlternateBackground.enabled = false;
            }
        }

        // For example, (4, 4) gives "x4" and (2, 6) gives "2-6".
        if (minAmount == maxAmount)
        {
            m_TxtQuantity.text = "x" + minAmount.ToString();
        }
        else
        {
            m_TxtQuantity.text = minAmount + "-" + maxAmount;
        }

        // This path has no bonus amount, so the banner and its text are hidden.
        SetBonusActive(false);

        // GetComponentInChildren also checks this object itself. With no tooltip button, the
        // tooltip step is skipped.
        TooltipButton button = GetComponentInChildren<TooltipButton>();
        if (button != null)
        {
            // Categories that need a key tooltip also receive the item ID; all other categories
            // get a plain name, description and image tooltip.
            if (TooltipButton.RequiresCustomKeyTooltip(Item.category))
            {
                button.SetCustomTooltipForKey(Item.ID, Item.localizedDisplayName, Item.localizedDisplayDescription, Item.img);
            }
            else
            {
                button.SetCustomTooltipWithImage(Item.localizedDisplayName, Item.localizedDisplayDescription, Item.img);
            }
        }
    }

    /// <summary>
    /// Currency version of Setup. The tooltip key is built from the ID, and the icon comes from a
    /// fixed mapping of three IDs to sprite names. The background and quantity handling match
    /// Setup.
    /// </summary>
    public void SetupCurrency(int currID, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false)
    {
        TooltipButton button = GetComponentInChildren<TooltipButton>();
        if (button != null)
        {
            // The key has the form "currency " plus the number, for example "currency 2".
            button.SetTooltip("currency " + currID);
        }

        switch (currID)
        {
            case 42:
                m_Img.SetSprite("UI_Eco_DaveCoin");
                break;
            case 2:
                m_Img.SetSprite("UI_Eco_Coin");
                break;
            case 1:
                m_Img.SetSprite("UI_Eco_Crowns");
                break;
            // An unmapped ID only logs an error, and the icon keeps whatever sprite it had. The
            // remaining setup still runs.
            default:
                Debug.LogError("[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + currID);
                break;
        }

        if (!showBackground && m_BackgroundImage != null)
            m_BackgroundImage.enabled = false;

        if (m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                m_AlternateBackground.enabled = true;
                m_BackgroundImage.enabled = false;
            }
            else
            {
                m_AlternateBackground.enabled = false;
            }
        }

        if (minAmount == maxAmount)
        {
            m_TxtQuantity.text = "x" + minAmount.ToString();
        }
        else
        {
            m_TxtQuantity.text = minAmount + "-" + maxAmount;
        }
        SetBonusActive(false);
    }

    #region Instantiate Functions
    /// <summary>
    /// Returns null for an unknown item ID before any object is created. The label shows the amount
    /// minus the bonus, and the bonus goes in the banner. For example, amount 12 with bonus 2 gives
    /// "x10" and "+2"; a bonus of 0 keeps the banner hidden.
    /// </summary>
    public static listItem_GenericItem InstantiateAsItem(int itemID, int amount, bool showBackground = true, bool useAlternateBG = false, int bonusAmount = 0)
    {
        GSItem item = ItemDB.GetItem(itemID);
        if (item == null)
            return null;

        var prefab = Instantiate();

        prefab.Item = item;

        prefab.m_Img.SetSprite(ItemDB.LoadSpriteImageName(itemID));
        if (prefab.m_Img.myImg.sprite == null)
        {
            // Fallback to the item's own img when the ID-based sprite lookup set nothing.
            prefab.m_Img.SetSprite(ItemDB.GetItem(itemID).img);
        }

        if (!showBackground && prefab.m_BackgroundImage != null)
            prefab.m_BackgroundImage.enabled = false;

        if (prefab.m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                prefab.m_AlternateBackground.enabled = true;
                prefab.m_BackgroundImage.enabled = false;
            }
            else
            {
                prefab.m_AlternateBackground.enabled = false;
            }
        }

        prefab.m_TxtQuantity.text = Core.Str.Build("x", (amount - bonusAmount).ToString());
        // The "+N" text is always built, but SetBonusActive ignores it unless the bonus is
        // positive.
        prefab.SetBonusActive(bonusAmount > 0, Core.Str.Build("+", bonusAmount.ToString()));

        TooltipButton button = prefab.GetComponentInChildren<TooltipButton>();
        if (button != null)
        {
            if (TooltipButton.RequiresCustomKeyTooltip(item.category))
            {
                button.SetCustomTooltipForKey(item.ID, item.localizedDisplayName, item.localizedDisplayDescription, item.img);
            }
            else
            {
                button.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);
            }
        }

        return prefab;
    }

    /// <summary>
    /// Range overload. The label is always "min-max", even for equal bounds (5, 5 gives "5-5").
    /// There is no img fallback when the ID-based sprite lookup fails.
    /// </summary>
    public static listItem_GenericItem InstantiateAsItem(int itemID, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false)
    {
        GSItem item = ItemDB.GetItem(itemID);
        if (item == null)
            return null;

        var prefab = Instantiate();

        prefab.m_Img.SetSprite(ItemDB.LoadSpriteImageName(itemID));

        if (!showBackground && prefab.m_BackgroundImage != null)
            prefab.m_BackgroundImage.enabled = false;

        if (prefab.m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                prefab.m_AlternateBackground.enabled = true;
                prefab.m_BackgroundImage.enabled = false;
            }
            else
            {
                prefab.m_AlternateBackground.enabled = false;
            }
        }

        prefab.m_TxtQuantity.text = minAmount + "-" + maxAmount;
        prefab.SetBonusActive(false);

        TooltipButton button = prefab.GetComponentInChildren<TooltipButton>();
        if (button != null)
        {
            if (TooltipButton.RequiresCustomKeyTooltip(item.category))
            {
                button.SetCustomTooltipForKey(item.ID, item.localizedDisplayName, item.localizedDisplayDescription, item.img);
            }
            else
            {
                button.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);
            }
        }
        return prefab;
    }

    /// <summary>
    /// Shows an arbitrary sprite with no item, tooltip or bonus. Only a positive quantity is
    /// written, as a bare number without the "x" prefix. The default of -1, or zero, leaves the
    /// label as the prefab has it.
    /// </summary>
    public static listItem_GenericItem InstantiateWithSprite(string spritePath, bool showBackground = true, bool useAlternateBG = false, int quantity = -1)
    {
        var prefab = Instantiate();

        prefab.m_Img.SetSprite(spritePath);

        if (!showBackground && prefab.m_BackgroundImage != null)
            prefab.m_BackgroundImage.enabled = false;

        if (prefab.m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                prefab.m_AlternateBackground.enabled = true;
                prefab.m_BackgroundImage.enabled = false;
            }
            else
            {
                prefab.m_AlternateBackground.enabled = false;
            }
        }

        if (quantity > 0)
        {
            prefab.m_TxtQuantity.text = quantity.ToString();
        }

        prefab.SetBonusActive(false);

        return prefab;
    }

    /// <summary>
    /// Currency factory. It uses the same tooltip key and ID-to-sprite mapping as SetupCurrency,
    /// and the same amount-minus-bonus label as the bonus overload of InstantiateAsItem. The
    /// background settings are applied last.
    /// </summary>
    public static listItem_GenericItem InstantiateAsCurrency(int currID, int amount, bool showBackground = true, bool showCurrencyAmount = true, bool useAlternateBG = false, int bonusAmount = 0)
    {
        var prefab = Instantiate();

        TooltipButton button = prefab.GetComponentInChildren<TooltipButton>();
        if (button != null)
        {
            button.SetTooltip("currency " + currID);
        }

        switch (currID)
        {
            case 42:
                prefab.m_Img.SetSprite("UI_Eco_DaveCoin");
                break;
            case 2:
                prefab.m_Img.SetSprite("UI_Eco_Coin");
                break;
            case 1:
                prefab.m_Img.SetSprite("UI_Eco_Crowns");
                break;
            default:
                Debug.LogError("[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + currID);
                break;
        }

        if (showCurrencyAmount)
        {
            prefab.m_TxtQuantity.text = Core.Str.Build("x", (amount - bonusAmount).ToString());
            prefab.SetBonusActive(bonusAmount > 0, Core.Str.Build("+", bonusAmount.ToString()));
        }
        else
        {
            // With the amount turned off, the label is blanked and the bonus is hidden regardless
            // of bonusAmount.
            prefab.m_TxtQuantity.text = string.Empty;
            prefab.SetBonusActive(false);
        }
        
        if (!showBackground && prefab.m_BackgroundImage != null)
            prefab.m_BackgroundImage.enabled = false;

        if (prefab.m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                prefab.m_AlternateBackground.enabled = true;
                prefab.m_BackgroundImage.enabled = false;
            }
            else
            {
                prefab.m_AlternateBackground.enabled = false;
            }
        }

        return prefab;
    }

    /// <summary>
    /// Pet factory. The label holds the upper-cased localized rarity, tinted with the rarity
    /// colour. The tooltip is set only when the pet's itemID resolves to an item, and it pairs the
    /// pet's name and image with that item's description. There is no showBackground option, so the
    /// main background stays as the prefab has it unless the alternate one replaces it.
    /// </summary>
    public static listItem_GenericItem InstantiateAsPet(Pet pet, bool useAlternateBG = false)
    {
        var prefab = Instantiate();

        prefab.m_Img.SetSprite(pet.image);
        prefab.m_TxtQuantity.text = pet.localizedRarity.ToUpper();
        prefab.m_TxtQuantity.color = pet.rarityColor;
        prefab.SetBonusActive(false);

        GSItem petItem = ItemDB.GetItem(pet.itemID);

        if (petItem != null)
        {
            TooltipButton button = prefab.GetComponentInChildren<TooltipButton>();

            if (button != null)
            {
                button.SetCustomTooltipWithImage(pet.localizedName, petItem.localizedDisplayDescription, pet.image);
            }
        }

        if (prefab.m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                prefab.m_AlternateBackground.enabled = true;
                prefab.m_BackgroundImage.enabled = false;
            }
            else
            {
                prefab.m_AlternateBackground.enabled = false;
            }
        }
        
        return prefab;
    }

    /// <summary>
    /// Same steps as InstantiateAsPet, applied to a GSPet.
    /// </summary>
    public static listItem_GenericItem InstantiateAsGSPet(GSPet pet, bool useAlternateBG = false)
    {
        var prefab = Instantiate();

        prefab.m_Img.SetSprite(pet.image);
        prefab.m_TxtQuantity.text = pet.localizedRarity.ToUpper();
        prefab.m_TxtQuantity.color = pet.rarityColor;
        prefab.SetBonusActive(false);

        GSItem petItem = ItemDB.GetItem(pet.itemID);

        if (petItem != null)
        {
            TooltipButton button = prefab.GetComponentInChildren<TooltipButton>();

            if (button != null)
            {
                button.SetCustomTooltipWithImage(pet.localizedName, petItem.localizedDisplayDescription, pet.image);
            }
        }

        if (prefab.m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                prefab.m_AlternateBackground.enabled = true;
                prefab.m_BackgroundImage.enabled = false;
            }
            else
            {
                prefab.m_AlternateBackground.enabled = false;
            }
        }

        return prefab;
    }

    /// <summary>
    /// Loads the prefab asset named "listItem_GenericItem" through DMBundleUtil and clones it
    /// without a parent, so callers must place the clone in the hierarchy. It returns the clone's
    /// own component.
    /// </summary>
    static listItem_GenericItem Instantiate()
    {
        GameObject instance = GameObject.Instantiate(DMBundleUtil.LoadAsset<GameObject>("listItem_GenericItem"));
        return instance.GetComponent<listItem_GenericItem>();
    }
    #endregion

    #region Icon animation
    /// <summary>
    /// Does nothing unless the transform carries this component. It resets the timer to 0, so
    /// calling it again during a run restarts the animation, and it stores the curve that Update
    /// evaluates.
    /// </summary>
    public static void Animate(Transform transform, AnimationCurve animationCurve)
    {
        listItem_GenericItem listItem = transform.GetComponent<listItem_GenericItem>();
        if (listItem == null)
            return;

        // In additional to the animation, we also want to ignore the bloop for a tad longer.
        if (transform.GetComponent<UIButtonBloop>() != null)
        {
            transform.GetComponent<UIButtonBloop>().ignoreOnInstantiateTime = 5f;
        }

        // Setting the flag is what makes Update start working. The timer reset makes the scale
        // start from 3x and the alpha from 0.
        listItem.m_Animating = true;
        listItem.m_Timer = 0;

        listItem.m_AnimationCurve = animationCurve;
    }

    /// <summary>
    /// Runs only while an animation is armed. The curve input is the elapsed time over 0.3 s. A
    /// curve output of 0 gives scale 3 and an output of 1 gives scale 1. LerpUnclamped lets the
    /// curve overshoot: an output of 1.1 gives scale 3 + (1 - 3) * 1.1 = 0.8.
    /// </summary>
    void Update()
    {
        if (!m_Animating)
            return;

        m_Timer += Time.deltaTime;
        float lerp = m_AnimationCurve.Evaluate(m_Timer / TOTAL_ANIMATION_DURATION);

        transform.localScale = Vector3.LerpUnclamped(Vector3.one * 3f, Vector3.one, lerp);
        // The alpha is clamped, so it holds at 1 from 0.05 s onward; before that it grows
        // linearly.
        m_Tint.SetAlpha(Mathf.Clamp01(m_Timer / ALPHA_ANIMATION_DURATION));

        // The last frame's curve input was just past 1, so the scale and alpha are snapped to
        // their exact final values. The hit effect is activated once, and clearing the flag makes
        // later Update calls return at once.
        if(m_Timer > TOTAL_ANIMATION_DURATION)
        {
            transform.localScale = Vector3.one;
            m_Tint.SetAlpha(1f);

            if (m_AnimationHitFX != null)
            {
                m_AnimationHitFX.SetActive(true);
            }

            m_Animating = false;
        }
    }
    #endregion //Icon animation

    #region Bonus
    /// <summary>
    /// Shared by every setup path. Null banner or text fields are skipped. The text object is
    /// shown, and given the text through LocUtil, only when the bonus is active and the text is
    /// non-empty.
    /// </summary>
    private void SetBonusActive(bool active, string bonusText = null)
    {
        if (m_BonusBanner != null)
        {
            m_BonusBanner.SetActive(active);
        }

        if (m_BonusQuantityText != null)
        {
            m_BonusQuantityText.gameObject.SetActive(active && !Core.Str.IsEmpty(bonusText));
            if (active && !Core.Str.IsEmpty(bonusText))
            {
                LocUtil.AssignText(m_BonusQuantityText, bonusText);
            }
        }
    }
    #endregion //Bonus
}
