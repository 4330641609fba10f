/*
 * Runs the rewards portal menu, which has two tabs, standard and elite. Each tab has a
 * server-supplied PortalGacha and a local reset time, stored in arrays indexed by the tab value.
 * Setup asks the server for portal info, then InitData stores the reply and InitializeTab draws
 * titles, costs, greyed buttons and the reward tiles. The pull, multi-pull and refresh buttons
 * send server requests whose callbacks call InitData again, play an animator state and re-grey the
 * buttons. The flags m_AnimationInProgress, m_PullInProgress and m_Refreshing block input while a
 * request or animation runs. They are cleared by BurnAway, MultiPullRewardsAnimation,
 * ShowSinglePullReward and RefreshFinished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using UnityEngine.UI;
using ServerObjects;

public class menu_GachaPortal : GameMenu, IGameMenu {
	/// <summary>
	/// The enum values double as indices into m_PortalData and m_ResetTimestamp, so Standard is
	/// slot 0 and Elite is slot 1. NumTabs is 2, the length of both arrays, and InitializeTab turns
	/// it away.
	/// </summary>
	private enum PortalTab
	{
		Standard,
		Elite,
		NumTabs
	}

	static readonly int kNUM_SLOTS = 8;
	public static readonly int kPORTAL_TOKEN = 19; //IS_Rewards Portal Ticket
	public static readonly int kPORTAL_TOKEN_VM = 20; //IS_VaultMasterPortal Ticket

	[SerializeField]
	Text m_TitleText;

	/// <summary>
	/// Indexed in parallel with m_RewardTileBackgrounds, m_RewardTileGlows and the active portal's
	/// rewardIDs, so those need at least as many entries as this list.
	/// </summary>
	[SerializeField]
	List<PortalRewardTile> m_RewardTiles;

	[SerializeField]
	Text m_RefreshTimerText;
	[SerializeField]
	Text m_EpicCountdownText;

	[SerializeField]
	GameObject m_TabStandard;
	[SerializeField]
	GameObject m_TabElite;

	[SerializeField]
	Image m_VipIcon;

	[SerializeField]
	Button m_PullButton;
	[SerializeField]
	Text m_PullText;
	[SerializeField]
	Text m_PullCostText;
	[SerializeField]
	SpriteSwapper m_PullCostIcon;

	[SerializeField]
	Button m_MultiPullButton;
	[SerializeField]
	Text m_MultiPullText;
	[SerializeField]
	Text m_MultiPullCostText;
	[SerializeField]
	SpriteSwapper m_MultiPullCostIcon;

	[SerializeField]
	Button m_RefreshButton;
	[SerializeField]
	Text m_RefreshCostText;

	[SerializeField]
	TooltipButton m_EpicInfoTooltip;

	/// <summary>
	/// Seconds the burn takes in BurnAway. At 0 its loop never runs and the final burn value is set
	/// at once.
	/// </summary>
	[SerializeField]
	float m_AnimationDuration = 1f;
	[SerializeField]
	Animator m_GachaPortalAnimator;
	[SerializeField]
	PortalRewardTile m_SinglePullReward;
	/// <summary>
	/// Evaluated at progress 0 to 1. The standard tab uses 1 minus its value, so the same curve
	/// plays in reverse there.
	/// </summary>
	[SerializeField]
	AnimationCurve m_BurnAnimationCurve;
	[SerializeField]
	PortalRewardTile m_MultiPullReward;
	/// <summary>
	/// Wait between one multi-pull tile starting its zoop and the next.
	/// </summary>
	[SerializeField]
	float m_MultiPullAnimateDelay = 0.2f;

	[SerializeField]
	Sprite m_StandardRewardBG;
	[SerializeField]
	Sprite m_VIPRewardBG;
	[SerializeField]
	Sprite m_StandardTierFiveBG;
	[SerializeField]
	Sprite m_VIPTierFiveBG;
	[SerializeField]
	List<SpriteRenderer> m_RewardTileBackgrounds;

	[SerializeField]
	List<SpriteRenderer> m_RewardTileGlows;
	[SerializeField]
	Sprite m_StandardItemGlow;
	[SerializeField]
	Sprite m_VIPItemGlow;

	private PortalTab m_ActiveTab;
	private bool m_Initialized = false;
	/// <summary>
	/// Grows by frame time in Update only while m_Swapping is set, and is reset to 0 at the end of
	/// BurnAway.
	/// </summary>
	private float m_AnimationTimer;
	private bool m_Swapping;
	/// <summary>
	/// Set just before a summon request is sent. It is cleared when a single pull fails, or when
	/// the reward display or burn finishes.
	/// </summary>
	private bool m_PullInProgress;
	private bool m_AnimationInProgress;
	/// <summary>
	/// Set when a refresh request is sent and again by PlaySwapFX for a refresh. Cleared when the
	/// request fails or by RefreshFinished.
	/// </summary>
	private bool m_Refreshing = false;

	private static readonly int kMULTIPULL_AMOUNT = 10;
	/// <summary>
	/// Entries stay null until a server reply with full portal data arrives for that tab.
	/// </summary>
	private PortalGacha[] m_PortalData = new PortalGacha[2];
	/// <summary>
	/// Game time at which each portal resets. For example, a reply at Time.time 100 with
	/// remainingSecs 3600 stores 3700.
	/// </summary>
	private float[] m_ResetTimestamp = new float[2];
	/// <summary>
	/// Clones of m_MultiPullReward, one per distinct reward of the last multi-pull.
	/// ClearMultiRewards destroys them.
	/// </summary>
	private List<PortalRewardTile> m_MultiPullRewardTiles = new List<PortalRewardTile>();

	

	/// <summary>
	/// Tiles start hidden and are shown tile by tile once data arrives. The camera swap happens at
	/// once, without waiting for the reply, and OnDisable reverses it.
	/// </summary>
	public void Setup() {
		// hide unused tiles 
		foreach (PortalRewardTile tile in m_RewardTiles) {
			tile.gameObject.SetActive(false);
		}

		// A missing user or a level below the feature's unlock level closes the menu instead of
		// loading it.
		if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("rewards portal")) {
			ServerManager.Instance.SendMSG_portalGetInfo((ServerObjects.ServerObj_Response resp) => {
				if (resp != null && resp.success) {
					InitData(resp);
					InitializeTab(PortalTab.Standard, true);
				}
				// Runs on failure too, so the loading indicator never stays up. On failure no tab
				// is initialised and m_Initialized stays false.
				LoadingManager.Instance.HideSmallLoad();
			});

			if (VillageManager.Instance != null) {
				if (VillageManager.Instance.villageCamera != null) {
					VillageManager.Instance.villageCamera.gameObject.SetActive(false);
				}
				if (VillageManager.Instance.gachaPortalCamera != null) {
					VillageManager.Instance.gachaPortalCamera.gameObject.SetActive(true);
				}
			}
			InitializePortalColor();
		} else {
			LoadingManager.Instance.HideSmallLoad();
			OnExitClicked();
		}
	}
	/// <summary>
	/// A reply with full portal data replaces the slot and restarts its reset time. A summon-only
	/// reply just copies epicCountdown into the slot already held. Standard and elite are handled
	/// independently, so one reply can update both.
	/// </summary>
	void InitData(ServerObj_Response resp) {

		if (resp.portalGacha != null) {
			m_PortalData[0] = resp.portalGacha;
			m_ResetTimestamp[0] = Time.time + resp.portalGacha.remainingSecs;
		} else if (resp.portalGachaSummon != null) {
			// ugly hack to catch the scenario where the countdown hit 0 and made a standard portal pull, but
			// no refresh data came down per server code.
			m_PortalData[0].epicCountdown = resp.portalGachaSummon.epicCountdown;
		}

		if (resp.portalGachaVM != null) {
			m_PortalData[1] = resp.portalGachaVM;
			m_ResetTimestamp[1] = Time.time + resp.portalGachaVM.remainingSecs;
		} else if (resp.portalGachaSummonVM != null) {
			// ugly hack to catch the scenario where the countdown hit 0 and made a standard portal pull, but
			// no refresh data came down per server code.
			m_PortalData[1].epicCountdown = resp.portalGachaSummonVM.epicCountdown;
		}
	}
	
	/// <summary>
	/// With firstTime the intro effect plays and the tiles are filled here directly. Otherwise the
	/// swap effect plays, and refresh decides whether it burns or waits for RefreshFinished.
	/// </summary>
	void InitializeTab(PortalTab tab, bool firstTime = false, bool refresh = false) {
		if (tab != PortalTab.Standard && tab != PortalTab.Elite) {
			return;
		}

		m_ActiveTab = tab;

		// The button of the tab that is not active is greyed.
		UIDesaturater.SetDesaturated(m_TabElite, tab == PortalTab.Standard);
		UIDesaturater.SetDesaturated(m_TabStandard, tab == PortalTab.Elite);

		bool isPlayerEligibleForElite = IsPlayerEligibleForElite();
		UIDesaturater.SetDesaturated(m_VipIcon.gameObject, !isPlayerEligibleForElite);

		// The slot for this tab must already be filled by InitData, since it is read here without
		// a null check.
		m_EpicCountdownText.text = m_PortalData[(int)tab].epicCountdown.ToString();

		m_EpicInfoTooltip.SetCustomTooltip(
			LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Header"),
			LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Description", new object[] { m_PortalData[(int)tab].epicCountdown }));

		m_PullText.text = LocUtil.Localize("TXT_UI_RewardPortal_PullAmount", new object[] { 1 });
		m_MultiPullText.text = LocUtil.Localize("TXT_UI_RewardPortal_PullAmount", new object[] { kMULTIPULL_AMOUNT });

		if (m_ActiveTab == PortalTab.Standard) {
			if (VillageManager.Instance != null) {
				VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, true, ReadoutEvent.ReadoutCategory.portalTokens, false, false, true);
			}

			m_TitleText.text = LocUtil.Localize("TXT_UI_RewardPortal_StandardPortal_Banner");

			m_PullCostIcon.SetSprite("Ico_PortalToken", false);
			m_MultiPullCostIcon.SetSprite("Ico_PortalToken", false);

			var portalProps = GSStaticData<GSPortal>.ByID("reward portal");
			if (portalProps != null) {
				bool shouldDesaturate = false;
				m_RefreshCostText.text = portalProps.m_RefreshCrownCost.ToString();
				// Greying only changes how the button looks. OnRefreshButtonClicked repeats the
				// gold check itself.
				if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, portalProps.m_RefreshCrownCost, false)) {
					shouldDesaturate = true;
				}

				UIDesaturater.SetDesaturated(m_RefreshButton.gameObject, shouldDesaturate);
			}

			int tokens = 0;
			// TryGetValue leaves tokens at 0 when the user holds no such item, so both pull
			// buttons grey.
			BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN, out tokens);

			UIDesaturater.SetDesaturated(m_PullButton.gameObject, tokens < 1);
			// The multi-pull button needs 10 tokens, the same as kMULTIPULL_AMOUNT.
			UIDesaturater.SetDesaturated(m_MultiPullButton.gameObject, tokens < 10);
		
		} else {
			if (VillageManager.Instance != null) {
				VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, true, ReadoutEvent.ReadoutCategory.portalTokensVM, false, false, true);
			}

			m_TitleText.text = LocUtil.Localize("TXT_UI_RewardPortal_VaultMasterPortal_Banner");

			m_PullCostIcon.SetSprite("Ico_PortalTokenElite", false);
			m_MultiPullCostIcon.SetSprite("Ico_PortalTokenElite", false);

			var portalPropsVM = GSStaticData<GSPortal>.ByID("vm reward portal");
			if (portalPropsVM != null) {
				bool shouldDesaturate = false;
				m_RefreshCostText.text = portalPropsVM.m_RefreshCrownCost.ToString();
				// On the elite tab, lacking VIP eligibility greys the refresh and pull buttons,
				// even with enough gold or tokens.
				if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, portalPropsVM.m_RefreshCrownCost, false) || !isPlayerEligibleForElite) {
					shouldDesaturate = true;
				}

				UIDesaturater.SetDesaturated(m_RefreshButton.gameObject, shouldDesaturate);
			}

			int tokensVM = 0;
			BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN_VM, out tokensVM);

			UIDesaturater.SetDesaturated(m_PullButton.gameObject, tokensVM < 1 || !isPlayerEligibleForElite);
			UIDesaturater.SetDesaturated(m_MultiPullButton.gameObject, tokensVM < 10 || !isPlayerEligibleForElite);
		}

		// Gives every tile the portal id of the active tab before the tiles are filled below.
		UpdatePortalSlots();

		if (firstTime) {
			PlayIntroFX();
			if (m_PortalData[(int)tab] != null) {
				for (int i = 0; i < m_RewardTiles.Count; i++) {
					// Tiles with an empty reward id are skipped, so they keep their earlier state.
					if (!Core.Str.IsEmpty(m_PortalData[(int)tab].rewardIDs[i])) {
						m_RewardTiles[i].Initialize(m_PortalData[(int)tab].rewardIDs[i]);
						// These are left over, but moot due to refreshes not being skippable.
						ShowSwapEffectCallbackForPrizeItem(i);
					}
				}
			}
		} else {
			// Later tile contents arrive through RefreshPrizeItemDuringAnimation and the show/hide
			// callbacks, not here.
			PlaySwapFX(refresh);
		}

		// Lets Update start writing the reset countdown.
		m_Initialized = true;
	}

	/// <summary>
	/// Re-greys only the pull buttons after a pull changes token counts. The title, costs and tiles
	/// stay as they are.
	/// </summary>
	void RefreshTab() {

		if (m_ActiveTab == PortalTab.Standard) {

			int tokens = 0;
			BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN, out tokens);

			UIDesaturater.SetDesaturated(m_PullButton.gameObject, tokens < 1);
			UIDesaturater.SetDesaturated(m_MultiPullButton.gameObject, tokens < 10);

		} else {
			bool isPlayerEligibleForElite = IsPlayerEligibleForElite();

			int tokensVM = 0;
			BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN_VM, out tokensVM);

			UIDesaturater.SetDesaturated(m_PullButton.gameObject, tokensVM < 1 || !isPlayerEligibleForElite);
			UIDesaturater.SetDesaturated(m_MultiPullButton.gameObject, tokensVM < 10 || !isPlayerEligibleForElite);
		}
	}

	void UpdatePortalSlots() {
		for (int i = 0; i < m_RewardTiles.Count; i++) {
			if (m_ActiveTab == PortalTab.Standard) {
				m_RewardTiles[i].SetPortalSlot("reward portal");
			} else if (m_ActiveTab == PortalTab.Elite) {
				m_RewardTiles[i].SetPortalSlot("vm reward portal");
			}
		}
	}

	/// <summary>
	/// The remaining time is truncated to whole seconds. For example, reset time 3700 at Time.time
	/// 3650.5 shows 49 seconds.
	/// </summary>
	protected override void Update() {
		base.Update();

		if (m_Initialized) {
			m_RefreshTimerText.text = TimeStringConverter.SecToString((int)(m_ResetTimestamp[(int)m_ActiveTab] - Time.time), TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
		}

		// The timer advances only during a tab-swap burn, so BurnAway sees real progress.
		if (m_Swapping) {
			m_AnimationTimer += Time.deltaTime;
		}
	}

	/// <summary>
	/// True once current VIP points reach any ElitePortal benefit.
	/// </summary>
	bool IsPlayerEligibleForElite() {

		if (GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.ElitePortal, Singleton<VipManager>.Instance.VipPoints) != null) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Turns a point requirement from properties into a tier, then into a 1-based level. A tier at
	/// sorted index 2 gives level 3, which is shown only in the locked-elite tooltip.
	/// </summary>
	int GetVipLevelForElite() {

		int requiredVipLevel = 0;

		int pointRequirement = GSProperties.ByIdAsInt("daily portal vip points for unlocking elite");
		GSVipTier requiredTier = GSVipTier.GetTierForPoints(pointRequirement);
		requiredVipLevel = requiredTier.GetSortedIndex() + 1;

		return requiredVipLevel;
	}

	/// <summary>
	/// Ignored during animations. ClearMultiRewards still runs when the tab is already active,
	/// which removes leftover multi-pull tiles.
	/// </summary>
	public void OnStandardTabClicked() {
		if (!m_AnimationInProgress) {
			ClearMultiRewards();
			if (m_ActiveTab != PortalTab.Standard) {
				InitializeTab(PortalTab.Standard);
			}
		}
	}

	public void OnEliteTabClicked() {
		if (!m_AnimationInProgress) {
			ClearMultiRewards();
			if (m_ActiveTab != PortalTab.Elite) {
				InitializeTab(PortalTab.Elite);
			}
		}
	}

	/// <summary>
	/// The checks run in order: refresh already pending, elite not eligible, not enough gold, then
	/// the request itself.
	/// </summary>
	public void OnRefreshButtonClicked() {

		if (m_Refreshing) {
			return;
		}

		if (m_ActiveTab == PortalTab.Elite && !IsPlayerEligibleForElite()) {
			return;
		}

		if (m_ActiveTab == PortalTab.Standard) {
			var portalProps = GSStaticData<GSPortal>.ByID("reward portal");
			int cost = 0;
			if (portalProps != null) {
				cost = portalProps.m_RefreshCrownCost;
			}

			// Standard passes the full refresh cost to the out-of-crowns menu.
			if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, cost, false)) {
				VillageManager.Instance.OpenMenu<menu_OutOfCrowns>(VillageManager.MenuType.Menu_OutOfCrowns,
					(menu_OutOfCrowns menu) => {
						menu.Setup(cost);
					});
				return;
			}

		} else if (m_ActiveTab == PortalTab.Elite) {
			var portalPropsVM = GSStaticData<GSPortal>.ByID("vm reward portal");
			int cost = 0;
			if (portalPropsVM != null) {
				cost = portalPropsVM.m_RefreshCrownCost;
			}

			long gold = BlitzHelper.currentUser.currency.ContainsKey(1) ? BlitzHelper.currentUser.currency[1] : 0;
			if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, cost, false)) {
				// Elite passes only the shortfall. A cost of 50 with 20 gold gives 30.
				int missing = (int)(cost - gold);
				VillageManager.Instance.OpenMenu<menu_OutOfCrowns>(VillageManager.MenuType.Menu_OutOfCrowns,
					(menu_OutOfCrowns menu) => {
						menu.Setup(missing);
					});
				return;
			}
		} 

		if (m_ActiveTab == PortalTab.Elite && !IsPlayerEligibleForElite()) {
			GSTooltip tooltip = new GSTooltip();
			tooltip.headerText = LocUtil.Localize("TXT_UI_RewardPortal_VMPortal_Locked_Header");
			tooltip.infoText = LocUtil.Localize("TXT_UI_RewardPortal_VMPortal_Locked_Description",
				new object[] { GetVipLevelForElite() });
			Tooltip.Get().OpenTooltip(tooltip);
			return;
		}

		// m_Refreshing is set before sending, so repeated clicks are ignored. On success
		// InitializeTab with refresh true keeps it set until RefreshFinished; on failure it is
		// cleared here.
		if (!m_AnimationInProgress) {
			m_Refreshing = true;
			ClearMultiRewards();
			ServerManager.Instance.SendMSG_portalRefresh(m_ActiveTab == PortalTab.Elite,
				(ServerObj_Response resp) => {
					if (resp != null && resp.success) {
						Debug.Log("[GachaPortal] refresh success.");
						InitData(resp);
						InitializeTab(this.m_ActiveTab, refresh:true);
					} else {
						m_Refreshing = false;
					}
				});
		}
	}

	/// <summary>
	/// Runs the locked-elite tooltip first, then the one-token check that opens resupply, then the
	/// summon.
	/// </summary>
	public void OnPullButtonClicked() {
		if (!m_AnimationInProgress && !m_PullInProgress) {
			ClearMultiRewards();
			int tokens = 0;
			int tokensVM = 0;
			BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN, out tokens);
			BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN_VM, out tokensVM);


			if (m_ActiveTab == PortalTab.Elite && !IsPlayerEligibleForElite()) {
				GSTooltip tooltip = new GSTooltip();
				tooltip.headerText = LocUtil.Localize("TXT_UI_RewardPortal_VMPortal_Locked_Header");
				tooltip.infoText = LocUtil.Localize("TXT_UI_RewardPortal_VMPortal_Locked_Description",
					new object[] { GetVipLevelForElite() });
				Tooltip.Get().OpenTooltip(tooltip);
				return;
			}

			if (m_ActiveTab == PortalTab.Standard && tokens < 1) {
				VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply,
					(Menu_Resupply menu) => {
						menu.Setup(ItemDB.GetItem(kPORTAL_TOKEN), menu_Shop.StoreCategory.packs, 1, false, this);
					});
				return;
			} else if (m_ActiveTab == PortalTab.Elite && tokensVM < 1) {
				VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply,
					(Menu_Resupply menu) => {
						menu.Setup(ItemDB.GetItem(kPORTAL_TOKEN_VM), menu_Shop.StoreCategory.packs, 1, false, this);
					});
				return;
			}

			m_PullInProgress = true;
			// The pull effect starts before InitData, so m_AnimationInProgress is already set. The
			// reward tile is filled but only shown when ShowSinglePullReward runs.
			ServerManager.Instance.SendMSG_portalSummon(m_ActiveTab == PortalTab.Elite, false,
				(ServerObj_Response resp) => {
					if (resp != null && resp.success) {
						PlayPullSingleFX();
						InitData(resp);
						Debug.Log("[GachaPortal] single summon success.");
						// Standard summon data is checked before elite, so only one countdown is
						// shown.
						if (resp.portalGachaSummon != null) {
							m_EpicCountdownText.text = resp.portalGachaSummon.epicCountdown.ToString();
							m_EpicInfoTooltip.SetCustomTooltip(
								LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Header"),
								LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Description", new object[] { resp.portalGachaSummon.epicCountdown }));
						} else if (resp.portalGachaSummonVM != null) {
							m_EpicCountdownText.text = resp.portalGachaSummonVM.epicCountdown.ToString();
							m_EpicInfoTooltip.SetCustomTooltip(
								LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Header"),
								LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Description", new object[] { resp.portalGachaSummonVM.epicCountdown }));
						}

						if (resp.portalGachaSummon != null && resp.portalGachaSummon.rewardIDs != null) {
							// Only the first id is used, and an array with more ids logs an error.
							m_SinglePullReward.Initialize(resp.portalGachaSummon.rewardIDs[0]);
							if (resp.portalGachaSummon.rewardIDs.Length > 1) {
								Debug.LogError("menu_GachaPortal.OnPullButtonClicked too many rewards found in single portal pull reward!");
							}
						} else if (resp.portalGachaSummonVM != null && resp.portalGachaSummonVM.rewardIDs != null) {
							m_SinglePullReward.Initialize(resp.portalGachaSummonVM.rewardIDs[0]);
							if (resp.portalGachaSummonVM.rewardIDs.Length > 1) {
								Debug.LogError("menu_GachaPortal.OnPullButtonClicked too many rewards found in single portal pull reward!");
							}
						}

						RefreshTab();
					} else {
						m_PullInProgress = false;
					}
				});
		}
	}

	/// <summary>
	/// Resupply asks for the shortfall: holding 3 standard tokens requests 7.
	/// </summary>
	public void OnMultipullButtonClicked() {
		if (!m_AnimationInProgress && !m_PullInProgress) {
			ClearMultiRewards();
			int tokens = 0;
			int tokensVM = 0;
			BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN, out tokens);
			BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN_VM, out tokensVM);

			if (m_ActiveTab == PortalTab.Elite && !IsPlayerEligibleForElite()) {
				GSTooltip tooltip = new GSTooltip();
				tooltip.headerText = LocUtil.Localize("TXT_UI_RewardPortal_VMPortal_Locked_Header");
				tooltip.infoText = LocUtil.Localize("TXT_UI_RewardPortal_VMPortal_Locked_Description",
					new object[] { GetVipLevelForElite() });
				Tooltip.Get().OpenTooltip(tooltip);
				return;
			}


			if (m_ActiveTab == PortalTab.Standard && tokens < kMULTIPULL_AMOUNT) {
				VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply,
					(Menu_Resupply menu) => {
						menu.Setup(ItemDB.GetItem(kPORTAL_TOKEN), menu_Shop.StoreCategory.packs, kMULTIPULL_AMOUNT-tokens, false, this);
					});
				return;
			} else if(m_ActiveTab == PortalTab.Elite && tokensVM < kMULTIPULL_AMOUNT) {
				VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply,
					(Menu_Resupply menu) => {
						menu.Setup(ItemDB.GetItem(kPORTAL_TOKEN_VM), menu_Shop.StoreCategory.packs, kMULTIPULL_AMOUNT-tokensVM, false, this);
					});
				return;
			}

			m_PullInProgress = true;
			ServerManager.Instance.SendMSG_portalSummon(m_ActiveTab == PortalTab.Elite, true,
				(ServerObj_Response resp) => {
					// The pull effect and clearing run before success is checked, so they also
					// happen on failure.
					PlayPullAllFX();
					ClearMultiRewards();
					if (resp != null && resp.success) {
						InitData(resp);
						Debug.Log("[GachaPortal] multi-summon success.");
						if (resp.portalGachaSummonVM != null) {
							m_EpicCountdownText.text = resp.portalGachaSummonVM.epicCountdown.ToString();
							m_EpicInfoTooltip.SetCustomTooltip(
								LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Header"),
								LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Description", new object[] { resp.portalGachaSummonVM.epicCountdown }));
						} else if (resp.portalGachaSummon != null) {
							m_EpicCountdownText.text = resp.portalGachaSummon.epicCountdown.ToString();
							m_EpicInfoTooltip.SetCustomTooltip(
								LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Header"),
								LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Description", new object[] { resp.portalGachaSummon.epicCountdown }));
						}

						// Counts duplicates so each distinct reward gets one tile with a count:
						// ids a, a, b give a:2 and b:1. Standard and elite ids go into the same
						// dictionary.
						Dictionary<string, int> rewardIDs = new Dictionary<string, int>();
						if (resp.portalGachaSummon != null && resp.portalGachaSummon.rewardIDs != null) {
							m_MultiPullReward.gameObject.SetActive(true);
							for (int i = 0; i < resp.portalGachaSummon.rewardIDs.Length; i++) {
								if (rewardIDs.ContainsKey(resp.portalGachaSummon.rewardIDs[i])) {
									int numItem = rewardIDs[resp.portalGachaSummon.rewardIDs[i]];
									rewardIDs[resp.portalGachaSummon.rewardIDs[i]]++;
								} else {
									rewardIDs.Add(resp.portalGachaSummon.rewardIDs[i], 1);
								}
							}
						}

						if (resp.portalGachaSummonVM != null && resp.portalGachaSummonVM.rewardIDs != null) {
							m_MultiPullReward.gameObject.SetActive(true);
							for (int i = 0; i < resp.portalGachaSummonVM.rewardIDs.Length; i++) {
								if (rewardIDs.ContainsKey(resp.portalGachaSummonVM.rewardIDs[i])) {
									int numItem = rewardIDs[resp.portalGachaSummonVM.rewardIDs[i]];
									rewardIDs[resp.portalGachaSummonVM.rewardIDs[i]]++;
								} else {
									rewardIDs.Add(resp.portalGachaSummonVM.rewardIDs[i], 1);
								}
							}
						}

						foreach (KeyValuePair<string, int> itemToAdd in rewardIDs) {
							// Each clone is parented beside the template and stays hidden until
							// MultiPullRewardsAnimation zoops it. The template itself is hidden
							// again afterwards.
							PortalRewardTile tile = Instantiate<PortalRewardTile>(m_MultiPullReward);
							tile.Initialize(itemToAdd.Key, itemToAdd.Value);
							tile.transform.SetParent(m_MultiPullReward.transform.parent);
							m_MultiPullRewardTiles.Add(tile);
							tile.gameObject.SetActive(false);
						}

						m_MultiPullReward.gameObject.SetActive(false);
						RefreshTab();
					}
				});
		}
	}

	public void OnInfoClicked() {
	}

	public void OnExitClicked() {
		CloseMenu();
	}

	public void ChangeTopConfig() {
		if (VillageManager.Instance != null) {
			VillageManager.Instance.SetLeftVisible(false);
			VillageManager.Instance.SetBottomVisible(false);
		}
	}

	protected override void OnEnable() {
		base.OnEnable();
	}

	/// <summary>
	/// Brings back the village camera that Setup swapped out.
	/// </summary>
	protected override void OnDisable() {
		if (VillageManager.Instance != null) {
			if (VillageManager.Instance.villageCamera != null) {
				VillageManager.Instance.villageCamera.gameObject.SetActive(true);
			}
			if (VillageManager.Instance.gachaPortalCamera != null) {
				VillageManager.Instance.gachaPortalCamera.gameObject.SetActive(false);
			}
		}
		base.OnDisable();
	}

	void PlayIntroFX() {
		PlayChosenFX("Intro", "Intro");
	}

	/// <summary>
	/// A tab change burns the portal through BurnAway, and m_Swapping lets Update advance its
	/// timer. A refresh skips the burn, and RefreshFinished clears the flags.
	/// </summary>
	void PlaySwapFX(bool refresh = false) {
		m_AnimationInProgress = true;
		PlayChosenFX("Swap", "Swap_old");
		m_Swapping = !refresh;
		if (!refresh) {
			StartCoroutine(BurnAway());
		} else {
			m_Refreshing = true;
		}
	}

	void PlayPullSingleFX() {
		m_AnimationInProgress = true;
		PlayChosenFX("Pull_01", "Pull_01");
	}

	void PlayPullAllFX() {
		m_AnimationInProgress = true;
		PlayChosenFX("Pull_All", "Pull_All");
	}

	void PlayIdleFX() {
		PlayChosenFX("Idle", "Idle01");
	}

	/// <summary>
	/// Enables the animator, then plays fxName from its start on layer 0.
	/// </summary>
	void PlayChosenFX(string fxName, string stateName) {
		if (m_GachaPortalAnimator != null) {
			float duration = GetAnimationStateDuration(stateName);

			m_GachaPortalAnimator.enabled = true;

			m_GachaPortalAnimator.Play(fxName, 0, 0f);
		}
	}

	/// <summary>
	/// Drives the _Burn float on the portal and rocks materials each frame from the curve. At the
	/// end it snaps to 0 for standard or 1 for elite. When a renderer or material is missing, it
	/// goes straight to clearing the flags.
	/// </summary>
	IEnumerator BurnAway() {
		if (VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalMeshRenderer != null &&
			VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalRocksMeshRenderer != null) {
			Material portal = VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalMeshRenderer.material;
			Material rocks = VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalRocksMeshRenderer.material;

			if (portal != null && rocks != null) {
				if (!portal.HasProperty("_Burn") || !rocks.HasProperty("_Burn")) {
					Debug.LogError("Portal or Portal Rocks Material does not have _Burn Property!");
				} else {
					while (m_AnimationTimer < m_AnimationDuration) {
						// A timer of 0.5 with a duration of 1 gives progress 0.5. The curve value
						// there is used as is for elite and as 1 minus it for standard.
						float time = Mathf.Clamp01(m_AnimationTimer / m_AnimationDuration);
						float wand = m_BurnAnimationCurve.Evaluate(time);

						if (m_ActiveTab == PortalTab.Standard) {
							wand = 1.0f - wand;
						}

						portal.SetFloat("_Burn", wand);
						rocks.SetFloat("_Burn", wand);
						yield return null;
					}
					if (m_ActiveTab == PortalTab.Standard) {
						portal.SetFloat("_Burn", 0.0f);
						rocks.SetFloat("_Burn", 0.0f);
					} else if (m_ActiveTab == PortalTab.Elite) {
						portal.SetFloat("_Burn", 1.0f);
						rocks.SetFloat("_Burn", 1.0f);
					}
				}
			}
		}

		m_AnimationInProgress = false;
		m_PullInProgress = false;
		m_Swapping = false;
		m_AnimationTimer = 0.0f;
		yield return null;
	}

	/// <summary>
	/// Starts at burn 0, the same value BurnAway leaves for the standard tab, which Setup opens
	/// first.
	/// </summary>
	void InitializePortalColor() {
		if (VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalMeshRenderer != null &&
			VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalRocksMeshRenderer != null) {
			Material portal = VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalMeshRenderer.material;
			Material rocks = VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalRocksMeshRenderer.material;

			if (portal != null && rocks != null) {
				if (!portal.HasProperty("_Burn") || !rocks.HasProperty("_Burn")) {
					Debug.LogError("Portal or Portal Rocks Material does not have _Burn Property!");
					return;
				}

				portal.SetFloat("_Burn", 0f);
				rocks.SetFloat("_Burn", 0f);
			}
		}
	}

	/// <summary>
	/// Searches the controller's clips for a matching name and returns 0 when there is no animator
	/// or no match.
	/// </summary>
	float GetAnimationStateDuration(string stateName) {
		if (m_GachaPortalAnimator != null) {
			var ac = m_GachaPortalAnimator.runtimeAnimatorController;
			AnimationClip[] clips = ac.animationClips;
			foreach (AnimationClip clip in clips) {
				if (clip.name == stateName) {
					return clip.length;
				}
			}
		}

		return 0f;
	}

	/// <summary>
	/// Replays the intro state and skips the idle one.
	/// </summary>
	public void BackToIdle() {
		if (!m_AnimationInProgress) {
			ClearMultiRewards();
			PlayIntroFX();
		}
	}

	/// <summary>
	/// Shows all reward tiles again with backgrounds for the current tab. The multi-pull clones are
	/// unparented before Destroy, so they leave the layout at once rather than at frame end.
	/// </summary>
	void ClearMultiRewards() {
		for (int i = 0; i < m_RewardTiles.Count; i++) {
			ShowSwapEffectCallbackForPrizeItem(i);
		}

		foreach (PortalRewardTile tile in m_MultiPullRewardTiles) {
			tile.transform.parent = null;
			Destroy(tile.gameObject);
		}

		m_MultiPullRewardTiles.Clear();
	}

	public void HideSwapEffectCallbackForPrizeItem(int prizeItemIndex) {
		m_RewardTiles[prizeItemIndex].gameObject.SetActive(false);
	}

	/// <summary>
	/// Tier 4 and above gets the tier-five background and the VIP glow in both tabs. For example, a
	/// standard tab at tier 4 gets m_StandardTierFiveBG and m_VIPItemGlow.
	/// </summary>
	public void ShowSwapEffectCallbackForPrizeItem(int prizeItemIndex) {
		m_RewardTiles[prizeItemIndex].gameObject.SetActive(true);
		if (m_ActiveTab == PortalTab.Standard) {
			if (m_RewardTiles[prizeItemIndex].PortalSlotTier >= 4) {
				m_RewardTileBackgrounds[prizeItemIndex].sprite = m_StandardTierFiveBG;
				m_RewardTileGlows[prizeItemIndex].sprite = m_VIPItemGlow;
			} else {
				m_RewardTileBackgrounds[prizeItemIndex].sprite = m_StandardRewardBG;
				m_RewardTileGlows[prizeItemIndex].sprite = m_StandardItemGlow;
			}
		} else if (m_ActiveTab == PortalTab.Elite) {
			if (m_RewardTiles[prizeItemIndex].PortalSlotTier >= 4) {
				m_RewardTileBackgrounds[prizeItemIndex].sprite = m_VIPTierFiveBG;
				m_RewardTileGlows[prizeItemIndex].sprite = m_VIPItemGlow;
			} else {
				m_RewardTileBackgrounds[prizeItemIndex].sprite = m_VIPRewardBG;
				m_RewardTileGlows[prizeItemIndex].sprite = m_StandardItemGlow;
			}
		}
	}

	/// <summary>
	/// Shows the tile filled by OnPullButtonClicked and unblocks input.
	/// </summary>
	public void ShowSinglePullReward() {
		m_SinglePullReward.gameObject.SetActive(true);
		m_AnimationInProgress = false;
		m_PullInProgress = false;
	}

	public void ShowMultiplePullRewards() {
		StartCoroutine(MultiPullRewardsAnimation());
	}

	/// <summary>
	/// With 10 distinct rewards and a 0.2 s delay, input unblocks about 2 s after the first zoop.
	/// </summary>
	IEnumerator MultiPullRewardsAnimation() {
		foreach (PortalRewardTile tile in m_MultiPullRewardTiles) {
			ZoopAnimation.StartZoop(tile.gameObject);
			yield return new WaitForSeconds(m_MultiPullAnimateDelay);
		}

		m_AnimationInProgress = false;
		m_PullInProgress = false;

		yield return null;
	}

	/// <summary>
	/// Refills one tile from the active tab's data and skips it when the slot is null or its id is
	/// empty.
	/// </summary>
	public void RefreshPrizeItemDuringAnimation(int prizeItemIndex) {
		if (m_PortalData[(int)m_ActiveTab] != null && !Core.Str.IsEmpty(m_PortalData[(int)m_ActiveTab].rewardIDs[prizeItemIndex])) {
			m_RewardTiles[prizeItemIndex].Initialize(m_PortalData[(int)m_ActiveTab].rewardIDs[prizeItemIndex]);
		}
	}

	/// <summary>
	/// Does nothing unless a refresh is pending, so extra calls are harmless.
	/// </summary>
	public void RefreshFinished() {
		if (m_Refreshing) {
			m_Refreshing = false;
			m_AnimationInProgress = false;
			m_PullInProgress = false;
		}
	}
}
