using System;
using System.Collections;
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

// The rewards popup: the black background and its fade times, the anchors the coins, crowns and
// stamina fly to, the item icon and the hero piece, and the rewards to show.
public partial class menu_ShowRewards
{
	private partial class RewardsToShow
	{
		public int crowns;
		public int coins;
		public List<itemsAddedObj> items;
		public List<unitDataObj> units;
		public int lootTokens;
	}

	public Image m_BGBlack;
	public RectTransform flySpriteAnchorCoin;
	public RectTransform flySpriteAnchorCrown;
	public RectTransform flySpriteAnchorStamina;
	public SpriteSwapper m_RewardIcon;
	public SpriteSwapper m_HeroPieceIcon;
	public GameObject m_HeroPieceObject;

	private float m_Animtime_blackBGIn;
	private float m_Animtime_blackBGOut;

	// The background comes in, the coins, crowns and loot stamina fly to their anchors (one sprite
	// for each 30, from 5 to 20, as the currency flyer throws them), each item and hero piece zoops
	// in turn, then the background goes, the menu closes and the caller is told.
	private IEnumerator ShowRewardSequence(RewardsToShow rts, Action<bool> endCallback)
	{
		m_BGBlack.gameObject.SetActive(true);
		yield return new WaitForSeconds(m_Animtime_blackBGIn);

		if (rts.coins > 0)
		{
			flySpriteAnchorCoin.gameObject.SetActive(true);
			SpriteFlyer.CreateFlyingCurrencySprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, transform, flySpriteAnchorCoin, FlyerCount(rts.coins), (int)LocalUser.CurrencyEnum.coins);
		}
		if (rts.crowns > 0)
		{
			flySpriteAnchorCrown.gameObject.SetActive(true);
			SpriteFlyer.CreateFlyingCurrencySprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, transform, flySpriteAnchorCrown, FlyerCount(rts.crowns), (int)LocalUser.CurrencyEnum.crowns);
		}
		if (rts.lootTokens > 0)
		{
			flySpriteAnchorStamina.gameObject.SetActive(true);
			SpriteFlyer.CreateQuickLootStaminaFlyingSprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, transform, flySpriteAnchorStamina, FlyerCount(rts.lootTokens));
		}

		foreach (itemsAddedObj item in rts.items)
		{
			m_RewardIcon.SetSprite(DB.ItemDB.LoadSpriteImageName(item.itemID));
			ZoopAnimation.StartZoop(m_RewardIcon.gameObject, true);
			yield return new WaitForSeconds(ZoopAnimation.ZOOP_DURATION);
		}
		m_RewardIcon.gameObject.SetActive(false);

		foreach (unitDataObj unit in rts.units)
		{
			GSCharacter character = GSCharacter.ByClassID(unit.classID);
			if (character == null)
			{
				continue;
			}
			m_HeroPieceObject.SetActive(true);
			m_HeroPieceIcon.SetSprite(character.image);
			ZoopAnimation.StartZoop(m_HeroPieceIcon.gameObject, true);
			yield return new WaitForSeconds(ZoopAnimation.ZOOP_DURATION);
		}

		yield return new WaitForSeconds(m_Animtime_blackBGOut);
		HideAllElements();
		CloseMenu();
		if (endCallback != null)
		{
			endCallback(true);
		}
	}

	private static int FlyerCount(int amount)
	{
		return Mathf.RoundToInt(Mathf.Clamp(amount / 30f, 5f, 20f));
	}
}
