/*
 * Builds reward tiles for horizontal reward rows and sets each one up as a generic icon, a hero, a
 * hero piece or a pet. CreateRewardItems expands some item categories into several tiles and
 * parents them under a container. The InstantiateAs methods load the prefab and call the matching
 * SetupAs method. InstantiateAsItem routes a single item to one of them by category. Hero and
 * hero-piece tiles keep a Character built from static data, so a click can open the hero info
 * menu. Without a button, the tooltip is filled instead.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Core;
using DB;

public class listItem_HorizontalReward : MonoBehaviour
{
	public GameObject heroPieceParent;
	public SpriteSwapper heroPieceImage;

	public SpriteSwapper rewardImage;
	public UnityEngine.UI.Text quantityText;

	public GameObject itemBG;

	public TooltipButton m_Tooltip;

	public GameObject heroParent;
	public SimpleCharacterPortrait heroPortrait;

	/// <summary>
	/// Item behind a generic tile. Tooltip text is taken from it when set, and the sprite name is
	/// used otherwise.
	/// </summary>
	protected GSItem m_Item;
	/// <summary>
	/// Runtime Character built in SetupAsHero or SetupAsHeroPiece and handed to the hero info menu
	/// on click.
	/// </summary>
	private Character m_CachedHero;
	private UnityEngine.UI.Button m_HeroButton;

	/// <summary>
	/// Adds tiles for one reward under container. Craft-feature and multipurpose items expand into
	/// their flattened contents, and only the first three entries are shown. Every other category
	/// gives one tile with the given quantity.
	/// </summary>
	public static void CreateRewardItems(GSItem item, int quantity, Transform container)
	{
		var max = 3;
		listItem_HorizontalReward newItem = null;

		switch (item.category)
		{
			// Quantity is ignored here; each entry shows its minimum quantity, rounded, as a
			// single count.
			case (int)ItemCategory.craftfeature:
				var flatQCList = CraftingDB.FlattenItemQC(item.ID);
				for (int i = 0; i < flatQCList.Count; i++)
				{
					if (i >= max)
						break;

					var qcItem = flatQCList[i];
					var qty = Mathf.RoundToInt(qcItem.minQuantity);
					newItem = InstantiateAsItem(qcItem.item, qty);
					newItem.transform.SetParent(container, false);
					newItem.GetComponent<RectTransform>().localScale = Vector3.one;
					newItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
				}
				break;
			// Multipurpose entries may carry a range. A quantity of 1.4 to 3.6 rounds to 1 and 4,
			// so the tile shows "x1 - x4".
			case (int)ItemCategory.multipurpose:
				List<CraftingDB.QuantityChanceItem> flatList = CraftingDB.FlattenMultipurposeQC(item.name_id);
				for(int i = 0; i < flatList.Count; i++)
				{
					if (i >= max)
						break;

					var qcItem = flatList[i];
					var min = Mathf.RoundToInt(qcItem.minQuantity);
					var maxQ = Mathf.RoundToInt(qcItem.maxQuantity);

					// A non-zero currency type shows that currency's sprite with the entry's item
					// attached for the tooltip. A zero currency type uses the normal per-category
					// path.
					if (qcItem.currencyType != 0)
					{
						newItem = InstantiateAsGeneric(ItemDB.CurrencySpritePath(qcItem.currencyType), min, qcItem.item, maxQ);
					}
					else
					{
						newItem = InstantiateAsItem(qcItem.item, min, maxQ);
					}

					// SetParent with false keeps the prefab's local layout. Scale and position are
					// then reset so the container's layout places the tile.
					newItem.transform.SetParent(container, false);
					newItem.GetComponent<RectTransform>().localScale = Vector3.one;
					newItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
				}
				break;
			default:
				newItem = InstantiateAsItem(item, quantity);
				newItem.transform.SetParent(container, false);
				newItem.GetComponent<RectTransform>().localScale = Vector3.one;
				newItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
				break;
		}

	}

	/// <summary>
	/// Chooses the tile type from the item's category and returns null when item is null. max is
	/// passed on only to the generic and hero-piece paths.
	/// </summary>
	public static listItem_HorizontalReward InstantiateAsItem(GSItem item, int quantity = 1, int max=-1)
	{
		if (item == null)
			return null;
		
		switch (item.category)
		{
			case (int)ItemCategory.hero:
				// Hero items name their character through the first attribute. A non-empty
				// stringValA is taken as the character ID, and otherwise val1 is used as a class
				// ID.
				GSItemAttributes itemAttribute = ItemDB.GetItemAttributes(item.ID).FirstOrDefault();
				if (itemAttribute == null)
				{
					Debug.LogErrorFormat("GSItem {0} does not have any GSItemAttributes!", item.ID);
					return null;
				}
			
				if (!string.IsNullOrEmpty(itemAttribute.stringValA))
				{
					return InstantiateAsHero(GSStaticData<GSCharacter>.ByID(ItemDB.GetItemAttributes(item.ID).FirstOrDefault().stringValA), quantity);
				}
				else
				{
					return InstantiateAsHero(GSCharacter.ByClassID(ItemDB.GetItemAttributes(item.ID).FirstOrDefault().val1), quantity);
				}

			case (int)ItemCategory.currencytype:
				return InstantiateAsHeroPiece(GSCharacter.ByTokenID(item.ID), quantity, max);

			case (int)ItemCategory.currencyamount:
				// The shown amount comes from ItemDB for this item, not from the quantity
				// argument.
				return InstantiateAsGeneric(ItemDB.CurrencySpritePath(item.ID), ItemDB.CurrencyAmount(item.ID), item, max);

			case (int)ItemCategory.buff:
			case (int)ItemCategory.sku:
			case (int)ItemCategory.ticket:
				return InstantiateAsGeneric(item.img != null ? item.img : string.Empty, quantity, item, max);

			case (int)ItemCategory.pet:
				GSPet pet = GSPet.ByItemID(item.ID);
				// Pets always show a count of 1, and SetupAsGSPet clears the quantity text anyway.
				return InstantiateAsPet(item, pet, 1);

			case (int)ItemCategory.lootbox:
				return InstantiateAsGeneric(item.img != null ? item.img : string.Empty, quantity, item, max);

			case (int)ItemCategory.vanitytype:
				return InstantiateAsGeneric(item.img != null ? item.img : string.Empty, quantity, item, max);

			case (int)ItemCategory.multipurpose:
			case (int)ItemCategory.weaponskinType:
			case (int)ItemCategory.weaponeffect:
			case (int)ItemCategory.weaponeffectType:
				return InstantiateAsGeneric(item.img != null ? item.img : string.Empty, quantity, item, max);

			default:
				// Unknown categories still return a blank tile, so callers get an object, but it
				// has nothing set up.
				Debug.LogError(typeof(listItem_HorizontalReward).Name + ": Couldn't handle item category: " + ((ItemCategory)item.category), null);
				return Instantiate();
		}
	}

	public static listItem_HorizontalReward InstantiateAsGeneric(string spriteName, int quantity, GSItem item, int max=-1)
	{
		var newItem = Instantiate();
		newItem.m_Item = item;
		newItem.SetupAsGeneric(spriteName, quantity, max);
		return newItem;
	}

	public static listItem_HorizontalReward InstantiateAsHeroPiece(GSCharacter staticCharacter, int quantity, int max = -1)
	{
		var newItem = Instantiate();
		newItem.SetupAsHeroPiece(staticCharacter, quantity, max);
		return newItem;
	}

	public static listItem_HorizontalReward InstantiateAsHero(GSCharacter staticCharacter, int quantity, GSItem aItem = null)
	{
		var newItem = Instantiate();
		newItem.SetupAsHero(staticCharacter, quantity);
		return newItem;
	}

	public static listItem_HorizontalReward InstantiateAsPet(GSItem item, GSPet pet, int quantity)
	{
		var newItem = Instantiate();
		newItem.SetupAsGSPet(item, pet, quantity);
		return newItem;
	}

	/// <summary>
	/// Loads the listItem_HorizontalReward prefab by name through DMBundleUtil, clones it, and
	/// returns its component.
	/// </summary>
	static private listItem_HorizontalReward Instantiate()
	{
		GameObject newObj = Object.Instantiate(DMBundleUtil.LoadAsset<GameObject>("listItem_HorizontalReward"));
		return newObj.GetComponent<listItem_HorizontalReward>();
	}

	/// <summary>
	/// Sets the item first so that the tooltip branch in the other overload can use it.
	/// </summary>
	public void SetupAsGeneric(string spriteName, int quantity, GSItem item)
	{
		m_Item = item;
		SetupAsGeneric(spriteName, quantity);
	}

	/// <summary>
	/// Quantity text shows a range only when max is positive and above quantity. Quantity 2 with
	/// max 5 gives "x2 - x5", while max -1 or max 2 gives "x2".
	/// </summary>
	public void SetupAsGeneric(string spriteName, int quantity, int max=-1)
	{
		rewardImage.gameObject.SetActive(true);
		rewardImage.SetSprite(spriteName);
		quantityText.text = "x" + quantity + (max > 0 && max > quantity ? " - x" + max : string.Empty);
		
		// Tooltip source in order: the attached item, a sprite name containing "Crowns", then one
		// containing "Coin". With none of these the tooltip is left unchanged.
		if(m_Tooltip != null && m_Item != null)
		{
			if(TooltipButton.RequiresCustomKeyTooltip(m_Item.category))
			{
				m_Tooltip.SetCustomTooltipForKey(m_Item.ID, m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img);
			}
			else
			{
				m_Tooltip.SetCustomTooltipWithImage(m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img);
			}
		}
		else if (m_Tooltip != null && spriteName.Contains("Crowns"))
		{
			m_Tooltip.SetTooltip("Crowns");
		}
		else if (m_Tooltip != null && spriteName.Contains("Coin"))
		{
			m_Tooltip.SetTooltip("Coins");
		}
	}

	public void SetupAsHeroPiece(GSCharacter staticCharacter, int quantity, int max=-1)
	{
		heroPieceParent.SetActive(true);
		heroPieceImage.SetSprite(staticCharacter.image);
		quantityText.text = "x" + quantity + (max > 0 && max > quantity ? " - x" + max : string.Empty);

		// Built with fixed defaults and the non-boss type. It is only used to fill the hero info
		// menu.
		m_CachedHero = Character.FromCharacter( staticCharacter, 0, 0, -1, null, null, -1f, BattleInitChar.BossType.NotBoss, 0 );
		
		// A Button on the tile makes a click open the hero menu, and the hover tooltip is
		// disabled. Without one, a hero-card tooltip is shown instead.
		m_HeroButton = GetComponent<UnityEngine.UI.Button>();
		if (m_HeroButton != null)
		{
			m_HeroButton.onClick.AddListener(OnHeroTokenClicked);

			if (m_Tooltip != null)
			{
				m_Tooltip.enabled = false;
			}
		}
		else
		{
			if (m_Tooltip != null)
			{
				m_Tooltip.SetCustomTooltipWithHeroCard(staticCharacter.localizedDisplayName + " " +staticCharacter.localizedName, staticCharacter.localizedStory, staticCharacter.id);
			}
		}
	}

	public void SetupAsHero(GSCharacter staticCharacter, int quantity)
	{
		heroParent.SetActive(true);
		heroPortrait.InitializeStaticCharacter(staticCharacter);
		quantityText.text = "x" + quantity;

		// Same default Character as in SetupAsHeroPiece. The only differences are the click
		// handler and the tooltip kind.
		m_CachedHero = Character.FromCharacter(staticCharacter, 0, 0, -1, null, null, -1f, BattleInitChar.BossType.NotBoss, 0);

		m_HeroButton = GetComponent<UnityEngine.UI.Button>();
		if (m_HeroButton != null)
		{
			m_HeroButton.onClick.AddListener(OnHeroButtonClicked);

			if (m_Tooltip != null)
			{
				m_Tooltip.enabled = false;
			}
		}
		else
		{
			if (m_Tooltip != null)
			{
				m_Tooltip.SetCustomTooltipWithHeroToken(staticCharacter.localizedDisplayName + " " + staticCharacter.localizedName, staticCharacter.localizedStory, staticCharacter.id);
			}
		}
	}

	public void SetupAsGSPet(GSItem item, GSPet pet, int quantity)
	{
		rewardImage.gameObject.SetActive(true);
		rewardImage.SetSprite(pet.image);
		quantityText.text = string.Empty;
		// Quantity text is empty but takes the pet's rarity color.
		quantityText.color = pet.rarityColor;

		if (m_Tooltip != null)
		{
			m_Tooltip.SetCustomTooltipWithImage(pet.localizedName + " ", item.localizedDisplayDescription, pet.image);
		}
	}

	/// <summary>
	/// The menu's Setup gets false here and true in OnHeroTokenClicked. That flag is the only
	/// difference between the two handlers.
	/// </summary>
	private void OnHeroButtonClicked()
	{
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>( VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
		{
			menu.Setup(m_CachedHero, false);
		});
	}
	
	private void OnHeroTokenClicked()
	{
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
		{
			menu.Setup(m_CachedHero, true);
		});
	}
	
}
