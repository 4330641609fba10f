/*
 * Drives the post-battle PVP result screen. Setup hides banners and winner effects, fills in
 * trophy and tournament-rank changes from values stored in PlayerPrefs, then starts DoSequence. On
 * a win, the sequence spawns a reward box at the enemy controller's position and waits until
 * Button_OpenBox sets m_BoxClicked. It then plays the open animation, dims the background and runs
 * the token fill menu; wins and losses both end with the result menu. Button clicks count only
 * after the drop coroutines set their ready flags, two seconds after spawning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using ServerObjects;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class RewardSequencePVP : MonoBehaviour
{
	public void Setup(ServerObj_Response respObj, Brawl brawl, bool playerWin)
	{
		this.m_TokenFillMenu.gameObject.SetActive(false);
		// Any non-null added list (items, keys or currency) marks this as a reward battle, which
		// is later passed to the token fill.
		if (respObj != null && (respObj.itemsAdded != null || respObj.keysAdded != null || respObj.curAdded != null))
		{
			this.m_IsRewardBattle = true;
		}
		this.m_HeroPieceRewardsItems.Clear();
		this.m_BannerPlayer.SetActive(false);
		this.m_BannerOpp.SetActive(false);
		this.m_PlayerWinnerText.SetActive(false);
		this.m_OpponentWinnerText.SetActive(false);
		this.m_PlayerTrumpets.SetActive(false);
		this.m_OpponentTrumpets.SetActive(false);
		base.gameObject.SetActive(true);
		this.m_RewardMenu.SetActive(false);
		this.m_ImgBlackBG.color = new Color(0f, 0f, 0f, 0f);
		this.mManager = UnityEngine.Object.FindObjectOfType<BattleManager>();
		this.m_ImgWinnerBannerUser.color = new Color(1f, 1f, 1f, 1f);
		this.m_ImgWinnerBannerOpp.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		this.txtUsername.text = BlitzHelper.currentUser.GetUsername();
		// An empty opponent username falls back to the localized unknown-user text.
		if (BattleInitData.pvpOpponentData.username == string.Empty)
		{
			this.txtEnemyName.text = ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
		}
		else
		{
			this.txtEnemyName.text = BattleInitData.pvpOpponentData.username;
		}
		this.txtEnemyTrophyTotal.text = BattleInitData.pvpOpponentData.numTrophies.ToString();
		// Trophy change is the current count minus the saved "lastTrophyCount" (default 0), and
		// the total shows the saved count. For example, saved 120 and now 135 gives "+15" in
		// green; now 110 gives "-10" in red; no change shows "+0".
		int lastTrophyCount = PlayerPrefs.GetInt("lastTrophyCount", 0);
		int trophyChange = BlitzHelper.currentUser.pvpTrophies - lastTrophyCount;
		this.txtTrophyTotal.text = lastTrophyCount.ToString();
		this.txtTrophyChange.text = ((trophyChange >= 0) ? ("+" + trophyChange.ToString()) : trophyChange.ToString());
		this.txtTrophyChange.color = ((trophyChange >= 0) ? ColorConstants.pvpTextGreen : ColorConstants.pvpTextRed);
		if (BattleUIManager.Instance().tapoutsideDetector != null)
		{
			BattleUIManager.Instance().tapoutsideDetector.SetActive(false);
		}
		if (brawl != null)
		{
			// Rank change is current rank minus the saved "lastTournyRank". A lower number is a
			// better rank, so saved 8 and now 5 gives -3: the up marker shows with "3".
			int lastRank = PlayerPrefs.GetInt("lastTournyRank", 0);
			int rank = brawl.UserByID(BlitzHelper.currentUser.ID).rank;
			BrawlUser brawlUser = brawl.UserByID(BattleInitData.pvpOpponentData.userID);
			int enemyRank = 0;
			// When the opponent is not in the brawl, their rank panel is hidden and enemyRank
			// stays 0.
			if (brawlUser != null)
			{
				this.txtEnemyRank.transform.parent.gameObject.SetActive(true);
				enemyRank = brawlUser.rank;
				this.txtEnemyRank.text = enemyRank.ToString();
			}
			else
			{
				this.txtEnemyRank.transform.parent.gameObject.SetActive(false);
			}
			int rankChange = rank - lastRank;
			this.m_RankUp.SetActive(rankChange < 0);
			this.m_RankDown.SetActive(rankChange > 0);
			this.txtRankTotal.text = rank.ToString();
			this.txtRankChange.text = Mathf.Abs(rankChange).ToString();
		}
		else
		{
			// Without a brawl the rank box is hidden and the change text shows the lowercased
			// no-brawl message.
			this.m_RankChangeBox.SetActive(false);
			LocUtil.AssignText(this.txtRankChange, ScriptLocalization.TXT_SCRIPTS_Pvp_NoBrawl.ToLower());
		}
		this.youWinGradient.SetActive(playerWin);
		this.enemyWinGradient.SetActive(!playerWin);
		this.m_BattleUI.gameObject.SetActive(false);
		// With skipFillUp false here, every win runs the full box and token fill steps.
		bool skipFillUp = false;
		// Tier defaults to 1 when there is no brawl.
		base.StartCoroutine(this.DoSequence(skipFillUp, playerWin, (brawl != null) ? brawl.tier : 1));
	}

	/// <summary>
	/// Each step is yielded in turn, so the box drop, open, fade and token fill finish in order
	/// before the result menu opens.
	/// </summary>
	private IEnumerator DoSequence(bool skipFillUp, bool playerWin, int tier)
	{
		if (playerWin)
		{
			if (!skipFillUp)
			{
				yield return this.SequenceDropBox();
				// Polls once per frame until Button_OpenBox sets the flag.
				while (!this.m_BoxClicked)
				{
					yield return null;
				}
				yield return this.SequenceOpenBox();
				yield return this.SequenceBGFade(new Color(0f, 0f, 0f, 0.5f));
				yield return this.SequenceOpenTokenFillMenu();
				// The token fill coroutine must finish before the result menu is shown.
				yield return this.m_TokenFillMenu.DoFill(this.m_IsRewardBattle, tier);
			}
			this.m_ButtonBoxOpen.gameObject.SetActive(false);
		}
		yield return this.SequenceOpenResultMenu(playerWin);
		yield return null;
	}

	public void Button_OpenBox()
	{
		// Clicks before the two-second drop wait are ignored, and the flag is set only while the
		// button is active, so it is set once.
		if (!this.m_BoxReadyToClick)
		{
			return;
		}
		if (this.m_ButtonBoxOpen.activeInHierarchy)
		{
			this.m_BoxClicked = true;
			this.m_ButtonBoxOpen.gameObject.SetActive(false);
		}
	}

	public void Button_OpenChest()
	{
		// Clicks count only after SequenceDropChest sets the ready flag.
		if (!this.m_ChestReadyToClick)
		{
			return;
		}
		if (this.m_ButtonChestOpen.activeInHierarchy)
		{
			this.m_ChestClicked = true;
			this.m_ButtonChestOpen.gameObject.SetActive(false);
		}
	}

	public void Button_BackToMap()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		Singleton<PostBattleClearManager>.Instance.EnterVillage();
	}

	private IEnumerator SequenceBGFade(Color toColor)
	{
		// The wait matches the 0.4 second tween, so the next step starts once the fade ends.
		this.m_ImgBlackBG.DOColor(toColor, 0.4f);
		yield return new WaitForSeconds(0.4f);
		yield return null;
	}

	private IEnumerator SequenceDropBox()
	{
		this.m_RewardChestInstance = UnityEngine.Object.Instantiate<GameObject>(this.m_BoxPrefab);
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_appear", false);
		// The box appears where the enemy controller stands and is turned to face the main camera.
		this.m_RewardChestInstance.transform.position = this.mManager.map.GetCurrentEnemyControllerOrientation().GetPosition();
		this.m_RewardChestInstance.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
		yield return new WaitForSeconds(2f);
		// Only now can Button_OpenBox register a click.
		this.m_BoxReadyToClick = true;
		yield return null;
	}

	private IEnumerator SequenceDropChest()
	{
		this.m_RewardChestInstance = UnityEngine.Object.Instantiate<GameObject>(this.m_ChestPrefab);
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_appear", false);
		this.m_RewardChestInstance.transform.position = this.mManager.map.GetCurrentEnemyControllerOrientation().GetPosition();
		this.m_RewardChestInstance.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
		yield return new WaitForSeconds(2f);
		// Only now can Button_OpenChest register a click.
		this.m_ChestReadyToClick = true;
		yield return null;
	}

	private IEnumerator SequenceOpenBox()
	{
		// Setting "death" on every child animator plays the opening animation.
		Animator[] animators = this.m_RewardChestInstance.GetComponentsInChildren<Animator>();
		foreach (Animator animator in animators)
		{
			if (animator != null)
			{
				animator.SetBool("death", true);
			}
		}
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_rewardbox_open", false);
		yield return new WaitForSeconds(1f);
		yield return null;
	}

	private IEnumerator SequenceOpenChest()
	{
		Animator[] animators = this.m_RewardChestInstance.GetComponentsInChildren<Animator>();
		foreach (Animator animator in animators)
		{
			if (animator != null)
			{
				animator.SetBool("death", true);
			}
		}
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_open", false);
		this.m_RewardChestInstance.GetComponent<PVPChestAnimController>().PlayChestOpenEffect();
		// Waits 1.4 seconds for the chest open effect to play.
		yield return new WaitForSeconds(1.4f);
		yield return null;
	}

	private IEnumerator SequenceOpenTokenFillMenu()
	{
		this.m_TokenFillMenu.gameObject.SetActive(true);
		// Slides in from x = -1010 to the centre over 0.4 seconds. Returns after one frame without
		// waiting for the tween, so DoFill starts while the menu is still sliding.
		this.m_TokenFillMenu.GetComponent<RectTransform>().anchoredPosition = new Vector2(-1010f, 0f);
		this.m_TokenFillMenu.GetComponent<RectTransform>().DOAnchorPos(Vector2.zero, 0.4f, false);
		yield return null;
		yield break;
	}

	private IEnumerator SequenceOpenResultMenu(bool playerWin)
	{
		// The winner's banner is drawn at full white and the loser's at half grey.
		if (playerWin)
		{
			this.youWinGradient.SetActive(true);
			this.m_PlayerWinnerText.SetActive(true);
			this.m_PlayerTrumpets.SetActive(true);
			this.m_BannerPlayer.SetActive(true);
			this.m_ImgWinnerBannerUser.color = new Color(1f, 1f, 1f, 1f);
			this.m_ImgWinnerBannerOpp.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		}
		else
		{
			this.enemyWinGradient.SetActive(true);
			this.m_OpponentWinnerText.SetActive(true);
			this.m_OpponentTrumpets.SetActive(true);
			this.m_BannerOpp.SetActive(true);
			this.m_ImgWinnerBannerUser.color = new Color(0.5f, 0.5f, 0.5f, 1f);
			this.m_ImgWinnerBannerOpp.color = new Color(1f, 1f, 1f, 1f);
		}
		// One frame passes before the reward menu and result sound appear.
		yield return null;
		this.m_RewardMenu.gameObject.SetActive(true);
		Singleton<AudioManager>.Instance.PlaySoundAndForget("pvp_defeatwinlose", false);
		yield break;
	}
}
