/*
 * Shows a floating popup for one bounty reward checkpoint, using the state stored on the
 * listitem_BountyReward passed to Setup. Setup picks the header by collect state, then fills the
 * icon and text: the final goal gets the revealed reward view (ShowReward), and every other goal
 * gets the rarity-only view (ShowHiddenReward). It then plays the zoop open animation. Update
 * keeps the popup on the checkpoint's tooltip anchor each frame and clamps it inside the screen.
 * Close hides the backdrop and zooms the popup out, but it leaves checkpoint set, so Update keeps
 * positioning it while it closes.
 */
using System.Linq;
using DB;
using Core;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class EventBountyTooltip : MonoBehaviour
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

	/// <summary>
	/// Null until the first Setup, which keeps Update idle; the bounty menu reads it again after
	/// Close to decide whether to claim.
	/// </summary>
	[System.NonSerialized]
	public listitem_BountyReward checkpoint;

	public void Setup(listitem_BountyReward checkpoint)
	{
		this.checkpoint = checkpoint;

		// True only when the goal is reached and not yet claimed; the dark backdrop and the
		// collect title then replace the normal title.
		bool collectRewards = checkpoint.m_ReadyForColection && !checkpoint.m_Collected;
		behindCollectDark.SetActive(collectRewards);
		title.gameObject.SetActive(!collectRewards);
		collectTitle.gameObject.SetActive(collectRewards);
		// Re-enabled on every Setup because the tooltip is reused, and a previous final-reward
		// call with no character may have hidden both lines.
		hero.gameObject.SetActive(true);
		rarity.gameObject.SetActive(true);

		if (!collectRewards)
		{
			if (checkpoint.m_WorldReward)
			{
				LocUtil.AssignText(title, ScriptLocalization.TXT_SCRIPTS_Event_WorldReward.ToUpper());
			}
			else
			{
				// Fills the goal's index into the localized tier-reward format, upper-cased.
				LocUtil.AssignText(title, string.Format(ScriptLocalization.TXT_SCRIPTS_Event_TierReward.ToUpper(), checkpoint.m_StaticBountyEventGoal.goalIndex));
			}
		}

		if (checkpoint.m_FinalReward)
		{
			ShowReward();
			// A chest reward, or a character lookup that failed, leaves nothing to name, so both
			// text lines are hidden.
			if (checkpoint.m_StaticCharacterReward == null)
			{
				hero.gameObject.SetActive(false);
				rarity.gameObject.SetActive(false);
			}
			else
			{
				LocUtil.LocalizeAndAssignText(hero, checkpoint.m_StaticBountyEventGoal.requirementDescription, GameUtil.FormatNumber(checkpoint.m_StaticBountyEventGoal.killsRequired));
				hero.color = ColorConstants.skillNameYellow;
				// The rarity line reads as the rarity name plus the localized token word, both
				// upper-cased and tinted with the rarity colour.
				LocUtil.AssignText(rarity, checkpoint.m_StaticCharacterReward.localizedRarityName.ToUpper() + " " + ScriptLocalization.TXT_SCRIPTS_ItemDetails_Token.ToUpper());
				rarity.color = checkpoint.m_StaticCharacterReward.rarityColor;
			}
		}
		else //Hidden Rewards
		{
			ShowHiddenReward();
			hero.color = Color.white;
			rarity.color = ColorConstants.skillNameYellow;
			// World rewards take their texts from the event, and tier goals take them from the
			// goal; the requirement text gets the formatted target number.
			if (checkpoint.m_WorldReward)
			{
				LocUtil.LocalizeAndAssignText(hero, checkpoint.m_BountyEvent.worldRewardDescription);
				LocUtil.LocalizeAndAssignText(rarity, checkpoint.m_BountyEvent.worldRequirementDescription, GameUtil.FormatNumber(checkpoint.m_BountyEvent.worldGoalNumber));
			}
			else
			{
				LocUtil.LocalizeAndAssignText(hero, checkpoint.m_StaticBountyEventGoal.rewardDescription);
				LocUtil.LocalizeAndAssignText(rarity, checkpoint.m_StaticBountyEventGoal.requirementDescription, GameUtil.FormatNumber(checkpoint.m_StaticBountyEventGoal.killsRequired));
			}
		}

		zoop.ZoopEvent(true);
	}

	public void Close()
	{
		behindCollectDark.SetActive(false);
		ZoopAnimation.StartZoop(gameObject, false);
	}

	/// <summary>
	/// Picks the art from the primary reward item's category; no primary item means the reward is a
	/// chest.
	/// </summary>
	private void ShowReward()
	{
		if (checkpoint.m_PrimaryRewardItem != null)
		{
			switch ((ItemCategory)checkpoint.m_PrimaryRewardItem.category)
			{
			case ItemCategory.Unit:
				heroPieceBG.SetActive(false);
				heroImage.gameObject.SetActive(true);
				heroRarity.gameObject.SetActive(true);
				quantity.gameObject.SetActive(false);
				heroImage.SetSprite(checkpoint.m_StaticCharacterReward.image);
				heroRarity.SetSprite(checkpoint.m_StaticCharacterReward.rarityIcon);
				break;
			case ItemCategory.UnitPiece:
				// Looks up this item's quantity range in its flattened crafting entries and shows
				// the integer average, e.g. min 3 and max 6 give (3+6)/2 = 4, shown as "x4".
				CraftingDB.QuantityChanceItem quantityChance = CraftingDB.FlattenItemQC(checkpoint.m_PrimaryRewardItem.ID).FirstOrDefault(x => x.item.ID == checkpoint.m_PrimaryRewardItem.ID);
				quantity.text = "x" + ((quantityChance.minQuantity + quantityChance.maxQuantity) / 2);
				heroPieceBG.SetActive(true);
				heroImage.gameObject.SetActive(false);
				heroRarity.gameObject.SetActive(false);
				quantity.gameObject.SetActive(true);
				heroTokenImage.SetSprite(checkpoint.m_StaticCharacterReward.image);
				break;
			// Any other category only logs, and every widget keeps whatever visibility the
			// previous Setup left.
			default:
				Debug.LogError("Unhandled challenge event tooltip item category: " + (ItemCategory)checkpoint.m_PrimaryRewardItem.category);
				break;
			}
		}
		else
		{
			// Chest
			heroPieceBG.SetActive(false);
			heroImage.gameObject.SetActive(true);
			heroRarity.gameObject.SetActive(false);
			quantity.gameObject.SetActive(false);
			heroImage.SetSprite("Chest_Icon");
		}
	}

	/// <summary>
	/// Same layout rules as ShowReward, except that the sprite names are built from rarity alone,
	/// so the actual hero stays hidden; the token case uses heroImage instead of the token
	/// background.
	/// </summary>
	private void ShowHiddenReward()
	{
		if (checkpoint.m_PrimaryRewardItem != null)
		{
			switch ((ItemCategory)checkpoint.m_PrimaryRewardItem.category)
			{
			case ItemCategory.Unit:
				heroPieceBG.SetActive(false);
				heroImage.gameObject.SetActive(true);
				heroRarity.gameObject.SetActive(false);
				quantity.gameObject.SetActive(false);
				heroImage.SetSprite("Ico_Hero_" + checkpoint.m_StaticCharacterReward.rarity);
				break;
			case ItemCategory.UnitPiece:
				CraftingDB.QuantityChanceItem quantityChance = CraftingDB.FlattenItemQC(checkpoint.m_PrimaryRewardItem.ID).FirstOrDefault(x => x.item.ID == checkpoint.m_PrimaryRewardItem.ID);
				quantity.text = "x" + ((quantityChance.minQuantity + quantityChance.maxQuantity) / 2);
				heroPieceBG.SetActive(false);
				heroImage.gameObject.SetActive(true);
				heroRarity.gameObject.SetActive(false);
				quantity.gameObject.SetActive(true);
				heroImage.SetSprite("Ico_Token_" + checkpoint.m_StaticCharacterReward.rarity);
				break;
			default:
				Debug.LogError("Unhandled challenge event tooltip item category: " + (ItemCategory)checkpoint.m_PrimaryRewardItem.category);
				break;
			}
		}
		else
		{
			// Chest
			heroPieceBG.SetActive(false);
			heroImage.gameObject.SetActive(true);
			heroRarity.gameObject.SetActive(false);
			quantity.gameObject.SetActive(false);
			heroImage.SetSprite("Chest_Icon");
		}
	}

	void Update()
	{
		if (checkpoint == null)
			return;

		// Snaps to the anchor's world position first, then corrects the result in canvas units
		// below.
		transform.position = checkpoint.m_TooltipPostion.position;

		RectTransform rect = GetComponent<RectTransform>();
		float canvasScale = Util.GetCanvasScale(rect);
		// clampOffset is the distance from the pivot to the left and bottom edges plus a 2-unit
		// margin, and sizePivotOffset is the distance to the right and top edges. For a width of
		// 200 with pivot x 0.5, x is held between 102 and the screen width divided by the canvas
		// scale, minus 102.
		Vector2 clampOffset = new Vector2(rect.rect.width * rect.pivot.x + 2f, rect.rect.height * rect.pivot.y + 2f);
		Vector3 sizePivotOffset = new Vector2(rect.rect.width * (1f - rect.pivot.x) + 2f, rect.rect.height * (1f - rect.pivot.y) + 2f);
		rect.anchoredPosition = new Vector2(Mathf.Clamp(rect.anchoredPosition.x, clampOffset.x, (Screen.width / canvasScale) - sizePivotOffset.x),
											Mathf.Clamp(rect.anchoredPosition.y, clampOffset.y, (Screen.height / canvasScale) - sizePivotOffset.y));
	}
}
