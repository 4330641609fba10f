/*
 * Runs a guild donation popup in which the player hands character tokens to the guild titan in
 * exchange for coins. GetUnits builds the character list and CreateGridList loads it into the
 * scroll box. MoveDonator places the donate panel over the chosen entry, and Donate counts each
 * donation locally while animating the coin reward. Donations pile up in m_CurrentDonations, and
 * SendDonation sends the whole batch in one server message. That happens after 5 idle seconds in
 * Update, or when the panel is closed, moved or the object is disabled. waitingForServerResponse
 * blocks Close and Scrolling while a send is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using ServerObjects;

public partial class DonationsPopup : MonoBehaviour
{
	public partial class CharacterCount
	{
		/// <summary>
		/// Pairs a character with a token count; characterInstance is filled in later by GetUnits
		/// only when the player owns a unit of that character.
		/// </summary>
		public CharacterCount(GSCharacter chara, int amount)
		{
			this.character = chara;
			this.count = amount;
		}
	}

	/// <summary>
	/// Hides the coin reward label so it only appears once Donate zooms it in.
	/// </summary>
	private void Awake()
	{
		this.m_DonationCoinRewardText.gameObject.SetActive(false);
	}

	private void Open()
	{
		this.m_Window.SetActive(true);
		this.m_CoinCount = CurrencyManager.getCurrency(LocalUser.CurrencyEnum.coins);
		this.m_Coins.text = ((long)this.m_CoinCount).ToString();
	}

	public void Close()
	{
		// Closing is refused while a batch is pending, so the response callback still finds the
		// popup's state intact.
		if (this.waitingForServerResponse)
		{
			return;
		}
		if (this.titanLevelledUp)
		{
			menu_Guild menu = VillageManager.Instance.GetMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild);
			if (menu != null)
			{
				menu.PlayLevelUpExplosion();
			}
			this.titanLevelledUp = false;
		}
		this.m_Window.SetActive(false);
		base.gameObject.SetActive(false);
		CurrencyExplosionManager.Get().PurgeIcons();
	}

	public void Update()
	{
		// While the donate button is held, DonateHeld is called again every 0.1 seconds, giving
		// auto-repeat donations.
		if (this.m_DonateHeld)
		{
			this.m_DonateButtonTimer += Time.deltaTime;
			if (this.m_DonateButtonTimer > 0.1f)
			{
				this.m_DonateButtonTimer = 0f;
				this.DonateHeld();
			}
		}
		else if (this.m_CurrentDonations > 0 && this.m_TimeToSend <= 0f && !this.waitingForServerResponse)
		{
			// The flag is set before sending. SendDonation clears m_CurrentDonations only when it
			// finds the list item. If it returns early, the count stays above zero, the flag is
			// dropped again, and the send is retried on a later frame.
			this.waitingForServerResponse = true;
			this.SendDonation(false);
			if (this.m_CurrentDonations > 0)
			{
				this.waitingForServerResponse = false;
			}
		}
		else
		{
			// m_TimeToSend keeps falling whenever there is nothing to send yet; Donate resets it
			// to 5, so a batch goes out 5 seconds after the last tap.
			this.m_TimeToSend -= Time.deltaTime;
		}
		if (this.m_DonationCoinTimer != null)
		{
			// Counts down the time the reward label stays up, clamped at zero; on reaching zero
			// the label is zoomed out and the timer is turned off with null.
			this.m_DonationCoinTimer = new float?(Mathf.Max(0f, this.m_DonationCoinTimer.Value - Time.deltaTime));
			float? donationCoinTimer = this.m_DonationCoinTimer;
			if (donationCoinTimer != null && donationCoinTimer.GetValueOrDefault() <= 0f)
			{
				this.m_DonationCoinTimer = null;
				ZoopAnimation.StartZoop(this.m_DonationCoinRewardText.gameObject, false, null);
			}
		}
	}

	public List<CharacterCount> GetUnits()
	{
		// Entries are keyed by tokenItemID, so when two visible characters share a token item,
		// only the first one seen is kept.
		var charDict = new Dictionary<int, CharacterCount>();
		CharacterCount ownerCharacter = null;
		foreach (GSCharacter gschar in GSStaticData<GSCharacter>.data.Values)
		{
			if (gschar.visible)
			{
				if (BlitzHelper.currentUser.items.ContainsKey(gschar.tokenItemID))
				{
					int amount = BlitzHelper.currentUser.items[gschar.tokenItemID];
					// The bonus character is kept apart so it can be put at the top of the list.
					if (this.m_DonationBonus != null && gschar.tokenItemID == this.m_DonationBonus.itemID)
					{
						ownerCharacter = new CharacterCount(gschar, amount);
					}
					else if (!charDict.ContainsKey(gschar.tokenItemID))
					{
						charDict.Add(gschar.tokenItemID, new CharacterCount(gschar, amount));
					}
				}
			}
		}
		foreach (Character character in BlitzHelper.currentUser.units.Values)
		{
			if (this.m_DonationBonus != null && character.tokenItemID == this.m_DonationBonus.itemID)
			{
				ownerCharacter = new CharacterCount(character, 0);
				ownerCharacter.characterInstance = character;
			}
			else
			{
				// Owned units whose tokens the player lacks still get an entry, with count 0, so
				// every owned unit is listed.
				if (!BlitzHelper.currentUser.items.ContainsKey(character.tokenItemID) && !charDict.ContainsKey(character.tokenItemID))
				{
					charDict.Add(character.tokenItemID, new CharacterCount(character, 0));
				}
				CharacterCount characterCount = null;
				if (charDict.TryGetValue(character.tokenItemID, out characterCount))
				{
					characterCount.characterInstance = character;
				}
			}
		}
		List<CharacterCount> units = new List<CharacterCount>(charDict.Values);
		// Sorts by token count, highest first; for example counts 3, 10 and 0 come out as 10, 3,
		// 0.
		units.Sort((CharacterCount character1, CharacterCount character2) => character2.count.CompareTo(character1.count));
		if (ownerCharacter != null)
		{
			units.Insert(0, ownerCharacter);
		}
		return units;
	}

	private void CreateGridList()
	{
		// Flushes any pending donations and hides the panel before the list items are replaced.
		this.CloseDonate();
		List<CharacterCount> units = this.GetUnits();
		List<DonationItemData> donationItems = new List<DonationItemData>();
		for (int i = 0; i < units.Count; i++)
		{
			// The bonus flag marks the entry whose token item matches the current DonationBonus.
			bool isEventCharacter = this.m_DonationBonus != null && units[i].character.tokenItemID == this.m_DonationBonus.itemID;
			donationItems.Add(new DonationItemData(units[i].character, this, units[i].characterInstance, isEventCharacter));
		}
		this.m_ScrollBox.AddItems<DonationItemData>(donationItems, this.m_EntryPrefab, false);
	}

	public void ChangeSort(string affinity = null)
	{
		this.CloseDonate();
		// A null or empty affinity removes the filter and shows all entries again.
		if (string.IsNullOrEmpty(affinity))
		{
			this.m_ScrollBox.ClearFilter();
		}
		else
		{
			this.m_ScrollBox.ApplyFilter((ScrollBox2DataSource data) => DataIsValidForAffinity(data, affinity));
		}
	}

	private bool DataIsValidForAffinity(ScrollBox2DataSource dataSource, string affinity)
	{
		DonationItemData donationItemData = dataSource as DonationItemData;
		return donationItemData != null && donationItemData.StaticCharacter.affinity == affinity;
	}

	public bool Init(DonationBonus bonus)
	{
		this.m_DonationBonus = bonus;
		this.m_Window.SetActive(false);
		base.gameObject.SetActive(true);
		this.m_DonatePanel.SetActive(false);
		// Without an entry prefab, nothing is built and false is returned; the object stays active
		// but its window stays hidden.
		if (this.m_EntryPrefab == null)
		{
			return false;
		}
		this.m_Coins.text = ((long)this.m_CoinCount).ToString();
		this.Open();
		// The grid is built only on the first successful Init; later calls reuse the existing
		// entries even if the bonus has changed.
		if (!this.m_Inited)
		{
			this.CreateGridList();
		}
		this.m_Inited = true;
		this.m_EntryPrefab.SetActive(false);
		return true;
	}

	public void MoveDonator(int classID)
	{
		this.m_CurrentTotal = 0;
		// Sends the previous selection's batch before m_SelectedClassID changes, because
		// SendDonation finds its list item by that id.
		this.SendDonation(true);
		this.m_DonatePanel.SetActive(false);
		this.m_SelectedClassID = classID;
		DonationListItem donationListItem = this.m_ScrollBox.FindListItem<DonationListItem>((DonationListItem match) => match.Character.classID == this.m_SelectedClassID);
		if (donationListItem == null)
		{
			return;
		}
		// Parenting to the entry and zeroing localPosition puts the panel on top of the entry.
		// Moving it back with worldPositionStays keeps that screen position under the panel's
		// usual parent.
		this.m_DonatePanel.transform.SetParent(donationListItem.transform, true);
		this.m_DonatePanel.transform.localPosition = Vector3.zero;
		this.m_DonatePanel.transform.SetParent(this.m_DonatePanelParent, true);
		this.m_HeroImage.SetSprite(donationListItem.Character.image, false);
		float tokenCount = 0f;
		if (BlitzHelper.currentUser.items.ContainsKey(donationListItem.Character.tokenItemID) && BlitzHelper.currentUser.items[donationListItem.Character.tokenItemID] > 0)
		{
			tokenCount = BlitzHelper.currentUser.items[donationListItem.Character.tokenItemID];
		}
		this.m_DonateButton.enabled = (tokenCount > 0f);
		UIDesaturater.SetDesaturated(this.m_DonateButton.image.gameObject, tokenCount <= 0f);
		this.m_TokenProgress.fillAmount = donationListItem.Fill;
		this.m_TokenCount.text = donationListItem.Readout;
		this.m_DonatePanel.SetActive(true);
		this.m_DonationCoinRewardText.gameObject.SetActive(false);
		this.m_DonationCoinTimer = null;
		// m_CurrentTotal holds the tokens still available, and DonateHeld stops donating once it
		// reaches zero.
		this.m_CurrentTotal = (int)tokenCount;
	}

	public void Donate()
	{
		this.m_TimeToSend = 5f;
		DonationItemData donationItemData = this.m_ScrollBox.Find<DonationItemData>((DonationItemData match) => match.StaticCharacter.classID == this.m_SelectedClassID);
		if (donationItemData == null)
		{
			return;
		}
		int rank = (donationItemData.CharacterInstance == null) ? 1 : donationItemData.CharacterInstance.rank;
		// The rank used to look up rank-up cost is capped at 5, and a character with no owned
		// instance counts as rank 1.
		GSCharacterRankUp rankUpCosts = GSCharacterRankUp.GetRankUpCosts(donationItemData.StaticCharacter.id, donationItemData.StaticCharacter.rarity, Mathf.Min(rank, 5));
		// The local count goes up only while it is below the tokens held, so a batch never claims
		// more tokens than the player has.
		if (BlitzHelper.currentUser.items.ContainsKey(donationItemData.StaticCharacter.tokenItemID) && this.m_CurrentDonations < BlitzHelper.currentUser.items[donationItemData.StaticCharacter.tokenItemID])
		{
			this.m_CurrentDonations++;
		}
		float coinReward = GSGuildDonation.ByRarity(donationItemData.StaticCharacter.rarity).coinReward;
		if (this.m_DonationBonus != null && donationItemData.StaticCharacter.tokenItemID == this.m_DonationBonus.itemID)
		{
			this.m_DonationCoinRewardText.text = "+" + GameUtil.FormatNumber(Mathf.RoundToInt(coinReward * 2f));
		}
		else
		{
			this.m_DonationCoinRewardText.text = "+" + GameUtil.FormatNumber(Mathf.RoundToInt(coinReward));
		}
		if (this.m_DonationCoinRewardText.gameObject.activeSelf)
		{
			this.m_DonationCoinRewardText.gameObject.SetActive(false);
		}
		ZoopAnimation.StartZoop(this.m_DonationCoinRewardText.gameObject, true, null);
		this.m_DonationCoinTimer = new float?(this.m_DonationCoinRewardDuration);
		// Example: at high quality 2 icons per rarity point, so rarity 3 gives 6 icons. For the
		// bonus character, 6 / 3 = 2 more icons makes 8, and the doubled reward is split evenly
		// across those 8 icons.
		int iconsPerRarity = (QualitySettings.GetQualityLevel() != StartSceneManager.HIGH_QUALITY_LEVEL) ? 1 : 2;
		int iconCount = Mathf.Max(iconsPerRarity * donationItemData.StaticCharacter.rarity, 1);
		if (this.m_DonationBonus != null && donationItemData.StaticCharacter.tokenItemID == this.m_DonationBonus.itemID)
		{
			coinReward *= 2f;
			iconCount += Mathf.Max(iconCount / 3, 1);
		}
		coinReward /= iconCount;
		for (int i = 0; i < iconCount; i++)
		{
			// Each icon adds its share to m_CoinCollections; UpdateCurrency takes one share off as
			// each icon arrives.
			this.m_CoinCollections.Add(coinReward);
		}
		DonationListItem donationListItem = this.m_ScrollBox.FindListItem<DonationListItem>((DonationListItem match) => match.Character.classID == this.m_SelectedClassID);
		if (donationListItem == null)
		{
			return;
		}
		CurrencyExplosionManager.Get().SpawnCurrencyExplosion(donationListItem.ImageTrans(), this.m_CoinAnchor.rectTransform, this.m_CoinAnchor.sprite, iconCount, new UnityAction(this.UpdateCurrency), null);
		float fill = 0f;
		float tokenCount = 0f;
		if (BlitzHelper.currentUser.items.ContainsKey(donationItemData.StaticCharacter.tokenItemID) && BlitzHelper.currentUser.items[donationItemData.StaticCharacter.tokenItemID] > 0)
		{
			// Remaining tokens are held minus donated in this batch. Example: 12 held, 2 donated,
			// cost 20 gives 10 remaining and a fill of 0.5.
			tokenCount = BlitzHelper.currentUser.items[donationItemData.StaticCharacter.tokenItemID] - this.m_CurrentDonations;
			fill = Mathf.Clamp(tokenCount / rankUpCosts.tokenQuantity, 0f, 1f);
			tokenCount = Mathf.Min(BlitzHelper.currentUser.items[donationItemData.StaticCharacter.tokenItemID], tokenCount);
		}
		// Below rank 6 the readout shows remaining tokens against the rank-up cost. From rank 6 up
		// it shows only the count, and the bar is either full or empty.
		if (donationItemData.Rank < 6)
		{
			this.m_TokenProgress.fillAmount = fill;
			this.m_TokenCount.text = string.Concat(new object[]
			{
				"<color=#fff985>",
				tokenCount,
				" </color><size=20>/ ",
				rankUpCosts.tokenQuantity,
				" </size>"
			});
		}
		else
		{
			this.m_TokenProgress.fillAmount = (tokenCount <= 0f) ? 0 : 1;
			this.m_TokenCount.text = "<color=#fff985>" + tokenCount + " </color>";
		}
		UIDesaturater.SetDesaturated(this.m_DonateButton.image.gameObject, tokenCount <= 0f);
		this.m_DonateButton.enabled = (tokenCount > 0f);
		donationListItem.ChangeFill(this.m_CurrentDonations);
		this.m_CurrentTotal = (int)tokenCount;
	}

	public void DonateHeld()
	{
		// Serves both as the press handler and as the repeat step from Update; resetting the timer
		// spaces repeats 0.1 seconds apart.
		this.m_DonateHeld = true;
		this.m_DonateButtonTimer = 0f;
		if (this.m_CurrentTotal > 0)
		{
			this.Donate();
		}
	}

	public void DonateReleased()
	{
		this.m_DonateHeld = false;
	}

	public void UpdateCurrency()
	{
		if (this.m_CoinCollections.Count > 0)
		{
			// Adds the last queued share to the displayed coin total; if no shares are left, a
			// call does nothing.
			this.m_CoinCount += this.m_CoinCollections[this.m_CoinCollections.Count - 1];
			this.m_CoinCollections.RemoveAt(this.m_CoinCollections.Count - 1);
			this.m_Coins.text = ((long)this.m_CoinCount).ToString();
			this.m_CoinAnim.PlayAnimation(true);
		}
	}

	public void CloseDonate()
	{
		this.SendDonation(true);
		this.m_DonatePanel.SetActive(false);
		// A titan level-up reported by a server response plays its explosion on the guild menu
		// once, and then the flag is cleared.
		if (this.titanLevelledUp)
		{
			menu_Guild menu = VillageManager.Instance.GetMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild);
			if (menu != null)
			{
				menu.PlayLevelUpExplosion();
			}
			this.titanLevelledUp = false;
		}
	}

	private void SendDonation(bool reinit)
	{
		if (this.m_CurrentDonations > 0)
		{
			DonationListItem item = this.m_ScrollBox.FindListItem<DonationListItem>((DonationListItem match) => match.Character.classID == this.m_SelectedClassID);
			if (item == null)
			{
				Debug.LogWarningFormat("Couldn't find donation item data at with classID {0}", new object[]
				{
					this.m_SelectedClassID
				});
				return;
			}
			// The callback captures item and reinit. It updates guild points, any new chest, the
			// titan level and the XP bars, then clears waitingForServerResponse.
			ServerManager.Instance.SendMSG_DonateTokens(item.Character.tokenItemID, this.m_CurrentDonations, BlitzHelper.currentUser.guild.guildInfo.guildTitanID, delegate(ServerObj_Response response)
			{
				if (response.donationData != null)
				{
					menu_Guild guildMenu = VillageManager.Instance.GetMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild);
					if (guildMenu != null)
					{
						menu_Guild.cachedDonationPoints += response.donationData.points;
					}
					if (response.donationData.chestAdded)
					{
						GuildUnopenedChest guildUnopenedChest = new GuildUnopenedChest();
						guildUnopenedChest.titanID = response.donationData.chestTitanID;
						guildUnopenedChest.titanExp = response.donationData.chestTitanExp;
						GuildManager.Instance.AddChest(guildUnopenedChest);
					}
					if (BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl != response.donationData.titan.level)
					{
						BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl = response.donationData.titan.level;
						if (guildMenu != null)
						{
							guildMenu.titanLevelText.text = "Lv " + response.donationData.titan.level;
							guildMenu.UpdatePointsBar(response.donationData.titan.level, response.donationData.points, true, false);
						}
						// Close and CloseDonate check this flag to play the level-up explosion.
						this.titanLevelledUp = true;
						if (guildMenu != null)
						{
							menu_Guild.SetTitanBonusText(guildMenu.titanBonusText, BlitzHelper.currentUser.guild.guildInfo.guildTitanID, BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl);
						}
					}
					else if (guildMenu != null)
					{
						guildMenu.UpdatePointsBar(response.donationData.titan.level, response.donationData.points, false, false);
					}
					if (guildMenu != null)
					{
						guildMenu.SetTitanXPBar(response.donationData.titan.level, response.donationData.titan.exp);
					}
					AnalyticsManager.Instance.GuildDonate(response.donationData);
					QuestManager.Instance.OnGuildDonated();
				}
				if (reinit)
				{
					// With reinit, the entry is rebuilt from the character to show its
					// post-donation state.
					item.ReInit(item.Character, this.m_DonationBonus != null && item.Character.tokenItemID == this.m_DonationBonus.itemID);
				}
				this.m_Coins.text = ((long)this.m_CoinCount).ToString();
				this.waitingForServerResponse = false;
			});
			// Cleared right after sending, so taps made before the response arrive start a new
			// batch.
			this.m_CurrentDonations = 0;
		}
	}

	public void Scrolling()
	{
		// Only a scroll with a finger or mouse button down closes the panel, and never while a
		// send is pending.
		if (Input.touchCount <= 0 && !Input.GetMouseButton(0))
		{
			return;
		}
		if (!this.waitingForServerResponse)
		{
			this.CloseDonate();
		}
	}

	private void OnDisable()
	{
		// Flushes any pending batch without rebuilding the entry, and zeroes m_CurrentTotal so a
		// held button cannot donate again until MoveDonator sets it.
		this.SendDonation(false);
		this.m_CurrentTotal = 0;
	}
}
