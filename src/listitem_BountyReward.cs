/*
 * One reward marker on the bounty track, for either a personal tier goal or the shared world goal.
 * The two public initializers record the context that the tooltip and menu read, then pass the
 * reward item ID to Initialize. Initialize flattens that item, chooses a primary item that prefers
 * a hero unit over hero tokens, resolves the character and sets the matching rarity icon. It then
 * shows the collected or uncollected panel and the ready glow. SetCollected switches the flags and
 * panels after a claim succeeds.
 */
using System;
using Core;
using DB;
using UnityEngine;
using UnityEngine.UI;

public class listitem_BountyReward : MonoBehaviour
{
	/// <summary>
	/// The anchor that the tooltip follows every frame.
	/// </summary>
	public Transform m_TooltipPostion;

	[SerializeField] private SpriteSwapper m_RewardIcon;
	[SerializeField] private GameObject m_ReadyGlow;
	[SerializeField] private GameObject m_NotCollectedPanel;
	[SerializeField] private GameObject m_CollectedPanel;

	/// <summary>
	/// Runtime state written by the initializers and read by EventBountyTooltip and
	/// menu_EventBounty; not serialized, so it exists only after an initializer runs.
	/// </summary>
	[NonSerialized] public bool m_FinalReward;
	[NonSerialized] public bool m_WorldReward;
	[NonSerialized] public BountyEvent m_BountyEvent;
	[NonSerialized] public GSBountyEventGoal m_StaticBountyEventGoal;
	[NonSerialized] public GSItem m_PrimaryRewardItem;
	[NonSerialized] public GSCharacter m_StaticCharacterReward;
	[NonSerialized] public bool m_Collected;
	[NonSerialized] public bool m_ReadyForColection;

	private Image m_ProgressBar;

	public void InitializeWorldGoal(BountyEvent bountyEvent, bool readyForCollection, bool collected)
	{
		name = bountyEvent.id;
		m_BountyEvent = bountyEvent;
		// A world goal never counts as final, so its tooltip always takes the hidden-reward
		// branch.
		m_FinalReward = false;
		m_WorldReward = true;
		Initialize(bountyEvent.worldGoalItemID, readyForCollection, collected);
	}

	public void InitializeBountyGoal(BountyEvent bountyEvent, GSBountyEventGoal staticBountyEventGoal, bool finalReward, bool readyForCollection, bool collected)
	{
		name = staticBountyEventGoal.id;
		m_BountyEvent = bountyEvent;
		m_StaticBountyEventGoal = staticBountyEventGoal;
		m_FinalReward = finalReward;
		m_WorldReward = false;
		Initialize(m_StaticBountyEventGoal.rewardItemID, readyForCollection, collected);
	}

	public void SetCollected()
	{
		m_ReadyForColection = false;
		m_Collected = true;
		m_NotCollectedPanel.SetActive(!m_Collected);
		m_CollectedPanel.SetActive(m_Collected);
	}

	private void Initialize(int rewardID, bool readyForCollection, bool collected)
	{
		m_ReadyForColection = readyForCollection;
		m_Collected = collected;

		var allItems = CraftingDB.FlattenItem(rewardID);
		bool isHero = false;
		bool isHeroToken = false;
		string debugStr = Core.Str.EMPTY;
		// A Unit item always wins, and a later Unit replaces an earlier one. A UnitPiece is taken
		// only while no Unit has been seen, e.g. [token A, hero B, token C] yields B.
		for (int j = 0; j < allItems.Count; j++)
		{
			// The listing is used only in the error message below.
			debugStr += "ID: " + allItems[j].ID + " Category: " + (ItemCategory)allItems[j].category + " Name: " + allItems[j].name + "\n";
			if (allItems[j].category == (int)ItemCategory.Unit)
			{
				isHero = true;
				isHeroToken = false;
				m_PrimaryRewardItem = allItems[j];
			}
			if (!isHero && allItems[j].category == (int)ItemCategory.UnitPiece)
			{
				isHeroToken = true;
				m_PrimaryRewardItem = allItems[j];
			}
		}

		if (isHero)
		{
			var attributes = ItemDB.GetItemAttributes(m_PrimaryRewardItem.ID);
			// The hero's character is found by the class ID in the first attribute's val1; an item
			// with no attributes gives null.
			m_StaticCharacterReward = (attributes.Count != 0) ? GSCharacter.ByClassID(attributes[0].val1) : null;
			if (m_StaticCharacterReward == null)
			{
				Debug.LogError("Couldn't find the character information related to itemID " + m_PrimaryRewardItem.ID);
			}
			else
			{
				m_RewardIcon.SetSprite("Ico_Hero_" + m_StaticCharacterReward.rarity);
			}
		}
		else
		{
			if (isHeroToken)
			{
				m_StaticCharacterReward = GSCharacter.ByTokenID(m_PrimaryRewardItem.ID);
				if (m_StaticCharacterReward == null)
				{
					Debug.LogError("Couldn't find the character information related to itemID " + m_PrimaryRewardItem.ID);
				}
				else
				{
					m_RewardIcon.SetSprite("Ico_Token_" + m_StaticCharacterReward.rarity);
				}
			}
			else
			{
				// With neither a hero nor a token the reward is treated as a chest, and only a
				// final goal reports that as an error.
				if (m_FinalReward)
					Debug.LogError("listitem_BountyReward.Initialize: Could not find a valid unit item. Item list:\n" + debugStr);
			}
		}

		m_NotCollectedPanel.SetActive(!m_Collected);
		m_CollectedPanel.SetActive(m_Collected);
		m_ReadyGlow.SetActive(m_ReadyForColection);
	}
}
