/*
 * Shows the reward tooltip for one event challenge checkpoint. Setup parents it at the
 * checkpoint's tooltip anchor, nudges it back inside the screen, fills in hero, rarity and
 * quantity for a unit or unit-piece reward, and picks the normal or collect title. Tapped hands
 * the stored checkpoint back to the stored callback, and Close zooms the tooltip out.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

using DB;
using Core;

public partial class EventChallengeTooltip : MonoBehaviour
{
	public GameObject heroPieceBG;
	public SpriteSwapper heroImage;
	public SpriteSwapper heroTokenImage;
	public SpriteSwapper heroRarity;
	public Text title;
	public Text collectTitle;
	public Text hero;
	public Text rarity;
	public Text quantity;
	public ZoopAnimation zoop;
	public GameObject behindCollectDark;

	System.Action<listItem_EventChallengeCheckpoint> onTap;
	listItem_EventChallengeCheckpoint checkpoint;

	public void Setup(listItem_EventChallengeCheckpoint checkpoint,
						System.Action<listItem_EventChallengeCheckpoint> onTap)
	{
		this.onTap = onTap;
		this.checkpoint = checkpoint;

        this.transform.SetParent(checkpoint.tooltipPosition);

        RectTransform t = (RectTransform)transform;
        t.anchoredPosition = Vector2.zero;

		// selfRect is the tooltip's screen rectangle at the anchor; clamping its corner keeps it
		// on screen, e.g. x = -30 with width 200 clamps to 0, and that +30 difference is added to
		// anchoredPosition.
		Rect selfRect = Core.Util.ScreenRectForRectTransform(t, null);
		Rect offsetRect = new Rect(
			new Vector2(Mathf.Clamp(selfRect.x, 0, Screen.width-selfRect.width), Mathf.Clamp(selfRect.y, 0, Screen.height-selfRect.height)),
			selfRect.size
			);

		t.anchoredPosition += (offsetRect.position - selfRect.position);

		// Workaround for a z fighter issue, it's near the top left corner at 0, and we jump to 45
		var pos = this.transform.localPosition;
		pos.z = 0.0f;
		this.transform.localPosition = pos;

		// SetParent keeps the world scale by default, so the local scale is set back to one to
		// follow the new parent's scale.
		this.transform.localScale = Vector3.one;

		// Staticcharacter could be unit or unitpiece
		switch((ItemCategory)checkpoint.rewardItem.category)
		{
			case ItemCategory.Unit:
				heroImage.SetSprite(checkpoint.staticCharacter.image, false);
				heroRarity.SetSprite(checkpoint.staticCharacter.rarityIcon, false);
				heroImage.gameObject.SetActive(true);
				heroPieceBG.gameObject.SetActive(false);
				quantity.gameObject.SetActive(false);
				LocUtil.AssignText(rarity, checkpoint.staticCharacter.localizedRarityName.ToUpper() + ' ' + I2.Loc.ScriptLocalization.TXT_SCRIPTS_ItemDetails_Hero.ToUpper());
			break;
			case ItemCategory.UnitPiece:

				heroTokenImage.SetSprite(checkpoint.staticCharacter.image, false);
				heroPieceBG.SetActive(true);
				heroImage.gameObject.SetActive(false);
			
				CraftingDB.QuantityChanceItem item = CraftingDB.FlattenItemQC(checkpoint.challengeBattle.rewardItemID).FirstOrDefault(x => x.item.ID == checkpoint.rewardItem.ID);
				// Shows the midpoint of the quantity range with integer division, e.g. min 3 and
				// max 6 give 9 / 2 = 4, shown as "x4".
				quantity.text = "x" + (item.minQuantity + item.maxQuantity) / 2;
				quantity.gameObject.SetActive(true);
				LocUtil.AssignText(rarity, checkpoint.staticCharacter.localizedRarityName.ToUpper() + ' ' + I2.Loc.ScriptLocalization.TXT_SCRIPTS_ItemDetails_Token.ToUpper());

				break;
			// Other categories only log an error, leaving the images, quantity and rarity text as
			// they were.
			default:
				Debug.LogError("Unhandled challenge event tooltip item category: " + ((ItemCategory)checkpoint.rewardItem.category).ToString());
			break;
		}
		
		// Only a beaten but uncollected checkpoint shows the collect title; the battle title text
		// is built only when it will be visible, and behindCollectDark is only turned off here.
		bool collect = checkpoint.beaten && !checkpoint.collected;

		if(!collect)
		{
			LocUtil.AssignText(title, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_Battle.ToUpper() + " " + checkpoint.challengeBattle.battleIndex + " " + I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_Reward.ToUpper());
			behindCollectDark.SetActive(false);
		}

		// Assign text and display correct title
		title.gameObject.SetActive(!collect);
		collectTitle.gameObject.SetActive(collect);
        
		hero.text = checkpoint.staticCharacter.localizedDisplayName + ' ' + checkpoint.staticCharacter.localizedName;
		rarity.color = checkpoint.staticCharacter.rarityColor;
		zoop.ZoopEvent(true, true);
	}

	public void Tapped()
	{
		if(onTap != null)
		{
			onTap(checkpoint);
		}
	}

	public void Close()
	{
        ZoopAnimation.StartZoop(this.gameObject, false, null);
	}
}
