/*
 * Shows a reward tooltip for one challenge checkpoint. Setup attaches it under the checkpoint's
 * tooltip anchor and nudges it back onto the screen. It then fills hero art, rarity, quantity and
 * title from the checkpoint's reward and plays the open animation. Setup also keeps the checkpoint
 * and a tap callback, which Tapped hands back so the owner decides what a tap does; Close plays
 * the zoop on the tooltip's own object.
 */
using System;
using System.Linq;
using DB;
using I2.Loc;
using UnityEngine;

public partial class EventChallengeTooltip : MonoBehaviour
{
    public void Setup(listItem_EventChallengeCheckpoint checkpoint, Action<listItem_EventChallengeCheckpoint> onTap)
    {
        this.onTap = onTap;
        this.checkpoint = checkpoint;
        this.transform.SetParent(checkpoint.tooltipPosition);
        RectTransform rectTransform = this.transform as RectTransform;
        rectTransform.anchoredPosition = Vector2.zero;
        // Measures the tooltip's screen rectangle at the anchor and clamps its corner so the whole
        // rectangle stays inside the screen. For example, x = -20 with width 100 on an 800-wide
        // screen clamps to 0, so the anchored position moves right by 20.
        Rect source = Core.Util.ScreenRectForRectTransform(rectTransform, null);
        Rect target = new Rect(new Vector2(Mathf.Clamp(source.x, 0f, (float)Screen.width - source.width), Mathf.Clamp(source.y, 0f, (float)Screen.height - source.height)), source.size);
        rectTransform.anchoredPosition += target.position - source.position;
        // SetParent keeps the world pose by default, so the local depth is zeroed and the scale
        // reset to one under the new parent.
        Vector3 localPosition = this.transform.localPosition;
        localPosition.z = 0f;
        this.transform.localPosition = localPosition;
        this.transform.localScale = Vector3.one;
        switch ((ItemCategory)checkpoint.rewardItem.category)
        {
            case ItemCategory.Unit:
                this.heroImage.SetSprite(checkpoint.staticCharacter.image, false);
                this.heroRarity.SetSprite(checkpoint.staticCharacter.rarityIcon, false);
                this.heroImage.gameObject.SetActive(true);
                this.heroPieceBG.gameObject.SetActive(false);
                this.quantity.gameObject.SetActive(false);
                LocUtil.AssignText(this.rarity, checkpoint.staticCharacter.localizedRarityName.ToUpper() + " " + ScriptLocalization.TXT_SCRIPTS_ItemDetails_Hero.ToUpper());
                break;
            case ItemCategory.UnitPiece:
                this.heroTokenImage.SetSprite(checkpoint.staticCharacter.image, false);
                this.heroPieceBG.SetActive(true);
                this.heroImage.gameObject.SetActive(false);
                // The quantity shown is the midpoint of this item's min and max reward amounts,
                // using integer division: min 3 and max 6 give "x4".
                CraftingDB.QuantityChanceItem quantityChanceItem = CraftingDB.FlattenItemQC(checkpoint.challengeBattle.rewardItemID).FirstOrDefault((CraftingDB.QuantityChanceItem x) => x.item.ID == checkpoint.rewardItem.ID);
                this.quantity.text = "x" + (quantityChanceItem.minQuantity + quantityChanceItem.maxQuantity) / 2;
                this.quantity.gameObject.SetActive(true);
                LocUtil.AssignText(this.rarity, checkpoint.staticCharacter.localizedRarityName.ToUpper() + " " + ScriptLocalization.TXT_SCRIPTS_ItemDetails_Token.ToUpper());
                break;
            // Other categories only log an error, leaving the image, quantity and rarity objects
            // as they were.
            default:
                Debug.LogError("Unhandled challenge event tooltip item category: " + (ItemCategory)checkpoint.rewardItem.category);
                break;
        }
        // A checkpoint that is beaten but not yet collected swaps the battle-reward title for the
        // collect title. behindCollectDark is only switched off in the other case.
        bool readyToCollect = checkpoint.beaten && !checkpoint.collected;
        if (!readyToCollect)
        {
            LocUtil.AssignText(this.title, ScriptLocalization.TXT_SCRIPTS_Generic_Battle.ToUpper() + " " + checkpoint.challengeBattle.battleIndex + " " + ScriptLocalization.TXT_SCRIPTS_Generic_Reward.ToUpper());
            this.behindCollectDark.SetActive(false);
        }
        this.title.gameObject.SetActive(!readyToCollect);
        this.collectTitle.gameObject.SetActive(readyToCollect);
        this.hero.text = checkpoint.staticCharacter.localizedDisplayName + " " + checkpoint.staticCharacter.localizedName;
        this.rarity.color = checkpoint.staticCharacter.rarityColor;
        this.zoop.ZoopEvent(true, true);
    }

    public void Tapped()
    {
        if (this.onTap != null)
        {
            this.onTap(this.checkpoint);
        }
    }

    public void Close()
    {
        ZoopAnimation.StartZoop(base.gameObject, false, null);
    }
}
