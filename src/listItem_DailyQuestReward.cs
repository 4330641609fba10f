/*
 * Shows one reward entry in a daily quest reward list: an icon, a count text and a tooltip. Two
 * Setup overloads take ready-made strings. The third takes a flattened crafting entry: it resets
 * per-item state, applies the generic icon, tooltip and count, and then lets a category-specific
 * step override parts of them. Hero token entries hide the plain icon and show the token image
 * instead. When a matching character is found, the tooltip becomes a callback, and TooltipCallback
 * then opens the hero info menu.
 */
using DB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#nullable disable
public partial class listItem_DailyQuestReward : MonoBehaviour
{
  public void Setup(string rewardIcon, string rewardText, string tooltipID)
  {
    this.m_RewardIcon.SetSprite(rewardIcon);
    this.m_RewardCountText.text = rewardText;
    this.m_Tooltip.SetTooltip(tooltipID);
  }

  public void Setup(
    string rewardIcon,
    string rewardText,
    string tooltipHeaderText,
    string tooltipInfoText,
    string tooltipImage)
  {
    this.m_RewardIcon.SetSprite(rewardIcon);
    this.m_RewardCountText.text = rewardText;
    this.m_Tooltip.SetCustomTooltipWithImage(tooltipHeaderText, tooltipInfoText, tooltipImage);
  }

  public void Setup(CraftingDB.QuantityChanceItem flattenedItem)
  {
    // The same object can be reused for a different entry, so the flags and cached character from
    // any earlier call are cleared first.
    this.m_Tooltip.m_JustCallback = false;
    this.m_OpenInfoMenu = false;
    this.m_CachedCharacterReference = null;
    this.m_FlattenedItem = flattenedItem;
    // This runs before the category switch so that each specific setup can overwrite the icon,
    // tooltip or count. Categories not listed keep this generic result.
    this.SetupIconAndQuantity();
    switch ((ItemCategory) this.m_FlattenedItem.item.category)
    {
      case ItemCategory.GiveCurrency:
        this.SetupAsCurrency();
        break;
      case ItemCategory.staminaItem:
        this.SetupAsStamina();
        break;
      case ItemCategory.UnitPiece:
        this.SetupAsUnit();
        break;
      case ItemCategory.Xp:
        this.SetupAsXP();
        break;
    }
    // For non-unit items, the token mask and background are disabled as components as well as
    // hidden. This undoes what SetupAsUnit may have enabled for an earlier item.
    if (this.m_FlattenedItem.item.category != (int) ItemCategory.UnitPiece)
    {
      this.m_RewardIcon.gameObject.SetActive(true);
      this.m_HeroTokenBG.gameObject.SetActive(false);
      this.m_HeroTokenMask.enabled = false;
      this.m_HeroTokenBG.enabled = false;
    }
    else
    {
      this.m_RewardIcon.gameObject.SetActive(false);
      this.m_HeroTokenBG.gameObject.SetActive(true);
    }
  }

  private void SetupIconAndQuantity()
  {
    if (!string.IsNullOrEmpty(this.m_FlattenedItem.item.img))
      this.m_RewardIcon.SetSprite(ItemDB.LoadSpriteImageName(this.m_FlattenedItem.item.ID));
    // Unit pieces skip the generic tooltip; SetupAsUnit switches the tooltip to callback mode
    // instead.
    if (this.m_FlattenedItem.item.category != (int) ItemCategory.UnitPiece)
      this.m_Tooltip.SetCustomTooltipWithImage(this.m_FlattenedItem.item.localizedDisplayName, this.m_FlattenedItem.item.localizedDisplayDescription, this.m_FlattenedItem.item.img);
    // Example: quantities 5 and 5 show "x5", while 2 and 4 show "x2-4".
    if (this.m_FlattenedItem.minQuantity == this.m_FlattenedItem.maxQuantity)
      this.m_RewardCountText.text = string.Format("x{0}", this.m_FlattenedItem.minQuantity);
    else
      this.m_RewardCountText.text = string.Format("x{0}-{1}", this.m_FlattenedItem.minQuantity, this.m_FlattenedItem.maxQuantity);
  }

  private void SetupAsCurrency()
  {
    GSItem gsItem = this.m_FlattenedItem.item;
    this.m_Tooltip.SetCustomTooltipWithImage(gsItem.localizedDisplayName, gsItem.localizedDisplayDescription, ItemDB.CurrencySpritePath(gsItem.ID));
    this.m_RewardIcon.SetSprite(ItemDB.CurrencySpritePath(gsItem.ID));
    // The count comes from the currency's own amount rather than the entry's quantity range, and
    // it replaces the text set in SetupIconAndQuantity.
    this.m_RewardCountText.text = string.Format("x{0}", ItemDB.CurrencyAmount(gsItem.ID).ToString());
  }

  private void SetupAsUnit()
  {
    this.m_CachedCharacterReference = GSCharacter.ByTokenID(this.m_FlattenedItem.item.ID);
    // If no character matches the token, the method returns with m_OpenInfoMenu still false, so
    // TooltipCallback does nothing. Setup still hides the plain icon for this entry.
    if (this.m_CachedCharacterReference == null)
      return;
    this.m_HeroTokenImage.SetSprite(this.m_CachedCharacterReference.image, false);
    this.m_HeroTokenMask.enabled = true;
    this.m_HeroTokenBG.enabled = true;
    this.m_HeroTokenBG.gameObject.SetActive(true);
    this.m_OpenInfoMenu = true;
    this.m_Tooltip.m_JustCallback = true;
  }

  private void SetupAsStamina()
  {
    List<GSItemAttributes> itemAttributes = ItemDB.GetItemAttributes(this.m_FlattenedItem.item.ID);
    int totalAmount = 0;
    // The shown amount is the sum of val1 over all of the item's attributes, ignoring the quantity
    // range. An item with no attributes shows "x0".
    foreach (GSItemAttributes gsItemAttributes in itemAttributes)
      totalAmount += gsItemAttributes.val1;
    this.m_RewardCountText.text = string.Format("x{0}", totalAmount);
  }

  private void SetupAsXP()
  {
    List<GSItemAttributes> itemAttributes = ItemDB.GetItemAttributes(this.m_FlattenedItem.item.ID);
    int totalAmount = 0;
    // This sums the attributes the same way as SetupAsStamina, then replaces the icon with a fixed
    // sprite name.
    foreach (GSItemAttributes gsItemAttributes in itemAttributes)
      totalAmount += gsItemAttributes.val1;
    this.m_RewardCountText.text = string.Format("x{0}", totalAmount);
    this.m_RewardIcon.SetSprite("UI_Eco_KitsuneToken");
  }

  public void TooltipCallback()
  {
    // Acts only for hero tokens that SetupAsUnit prepared with a found character.
    if (!this.m_OpenInfoMenu || this.m_CachedCharacterReference == null)
      return;
    VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, menu => menu.SetupFromStatic(this.m_CachedCharacterReference));
  }
}
