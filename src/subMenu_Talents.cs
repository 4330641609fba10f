/*
 * Runs a talent screen for one character. Initialize stores the character and builds an
 * affinity-to-color table. ShowTalentRunes, ShowResources and ShowTalentPoints then fill the
 * talent rows, the cost slots and the point counter from the GS data tables. ShowTalentRunes must
 * run before ShowResources because it assigns m_TalentTree, which ShowResources reads.
 * PurchaseTalentPoint repeats the screen's caps, sends one server request at a time and, on
 * success, plays effects and calls Refresh to redraw all three parts. While the screen is open,
 * Update keeps the village hero model hidden until OnExitClicked sets m_Exiting and shows the
 * model again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Tweening;

public partial class subMenu_Talents : MonoBehaviour
{
	public Character Character { get { return m_Character; } }
	
    public void Initialize(Character character)
	{
		// A null character returns at once, leaving the previous character, the tutorials and the
		// village state untouched.
		if (null == character)
		{
			return;
		}
        IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.TALENTS_LOW_LEVEL);
        IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.TALENTS);
		
		m_Exiting = false;
        // The table is built only on the first Initialize of this instance, so its keys and colors
        // stay fixed for later opens and GetColorForAffinity falls back to ColorConstants before
        // then.
        if (m_ColorConstants == null)
        {
			
            m_ColorConstants = new Dictionary<string, Color>();
            m_ColorConstants.Add("Dark", m_ColorConstantDark);
            m_ColorConstants.Add("Elemental", m_ColorConstantElemental);
            m_ColorConstants.Add("Gaea", m_ColorConstantGaea);
            m_ColorConstants.Add("Mirror", m_ColorConstantMirror);
            m_ColorConstants.Add("Wyld", m_ColorConstantWyld);
        }
		
		// The character is stored before the Show calls because all three read m_Character.
		m_Character = character;
		
		ShowTalentRunes();
		ShowResources();
		ShowTalentPoints();
		
		SetUpRulesButton();
		//the number of talent points lost
		int pointsLost = 0;
		//set the text on the reset button
		m_ResetDescriptionText.text = LocUtil.Localize("TXT_UI_Talents_Reset", new object[] { pointsLost });
		
        // Both popups are hidden here so every open starts with neither showing.
        m_TalentInfoPopup.gameObject.SetActive(false);
        m_TalentResetAdvancedPopup.gameObject.SetActive(false);
		
		if (VillageManager.Instance != null)
		{
	        // OnExitClicked makes the same call with the third and eighth flags set to true and
	        // the defaulted category, which undoes this layout.
	        VillageManager.Instance.SetTopVisible(true, false, false, false, false, false, false, false, false, true, ReadoutEvent.ReadoutCategory.heroTalents);
		}
		//hide the village's instance of the model
		VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(false);
        // Plays the opening zoop; OnExitClicked passes false to run it the other way.
        ZoopAnimation.StartZoop(gameObject, true, null);
	}
	
	public void ShowTalentRunes()
	{
		foreach(TalentRow talentRow in m_TalentRows)
		{
			// Every row gets a reference to this menu first, even rows the current tree leaves
			// unused.
			talentRow.Initialize(this);
		}

		m_TalentTree = GSTalentPreset.GetTalentTree(m_Character.affinity);
		if (null == m_TalentTree)
		{
			return;
		}
		
		m_UpgradesAvailableText.text = m_Character.TalentPoints.ToString();

		int numRows = m_TalentTree.GetRowCount();
		// Extra tree rows are dropped: a tree with 7 rows and 5 TalentRow objects logs a warning
		// and fills only the first 5.
		if (numRows > m_TalentRows.Count)
		{
			Debug.LogWarning(Core.Str.Build(new string[] {
					"[subMenu_Talents] talent data for ", m_Character.localizedDisplayName, " has more than ", m_TalentRows.Count.ToString(), " rows!"
				}));
			numRows = Mathf.Min(numRows, m_TalentRows.Count);
		}
		for (int rowIndex = 0; rowIndex < numRows; rowIndex ++)
		{
			// The column count depends only on rarity, so every row is filled across the same
			// width.
			int totalColumns = m_TalentTree.GetMaxColumnCount(m_Character.rarity);
			int unlockedColumnCount = m_TalentTree.GetUnlockedColumnCount(rowIndex, m_Character);
			int rowLevel = 0;
			int rowMaxLevel = 0;
			for (int columnIndex = 0; columnIndex < totalColumns; columnIndex++)
			{
				int talentLevelForColumn = m_TalentTree.GetTalentLevel(rowIndex, columnIndex, m_Character);
				int talentMaxLevelForColumn = m_TalentTree.GetTalentMaxLevel(rowIndex, columnIndex, m_Character);

				// Columns below unlockedColumnCount count as unlocked: with a count of 2, columns
				// 0 and 1 are unlocked and column 2 onward is locked.
				bool unlocked = columnIndex < unlockedColumnCount;
                // A positive level shows the learned talent and level 0 shows the zero-level
                // entry. A negative level places no icon but still adds to the row totals.
                if (talentLevelForColumn > 0)
				{
					var talent = m_TalentTree.GetTalent(rowIndex, columnIndex, m_Character);
                    m_TalentRows[rowIndex].InitializeIcon(talent, rowIndex, columnIndex, talentLevelForColumn, talentMaxLevelForColumn, m_Character, unlocked);
                }
				else if (talentLevelForColumn == 0)
				{
					var talent = m_TalentTree.GetZeroLevelTalent(rowIndex, columnIndex, m_Character);
					m_TalentRows[rowIndex].InitializeIcon(talent, rowIndex, columnIndex, 0, talentMaxLevelForColumn, m_Character, unlocked);
				}

				// Example: levels 2, 0 and 1 with a max of 3 each give a header of 3/9.
				rowLevel += talentLevelForColumn;
				rowMaxLevel += talentMaxLevelForColumn;
			}
			
			// Row numbers shown to the player start at 1.
			m_TalentRows[rowIndex].SetRowHeader(rowIndex + 1, rowLevel, rowMaxLevel);
            m_TalentRows[rowIndex].SetConnectors();
        }
		
		if (null != m_ResetButton)
		{
			// The reset button is only greyed when no talent points are spent; OnResetClicked
			// checks the same condition again and shows a tooltip.
			bool interactable = m_Character.TalentLevel > 0;
			UIDesaturater.SetDesaturated(m_ResetButton.gameObject, !interactable);
		}
	}
	
	public void ShowResources()
	{
		// Every requirement slot is hidden first, so only slots filled further down become
		// visible.
		foreach (var container in m_RequirementContainer)
	        container.SetActive(false);
        foreach (var icon in m_RequirementIcon)
            icon.gameObject.SetActive(false);
        foreach (var num in m_RequirementNum)
            num.gameObject.SetActive(false);
        foreach (var div in m_RequirementDiv)
            div.gameObject.SetActive(false);
		
        // The cost looked up is for the next point, TalentLevel + 1.
        GSTalentUpgradeCost cost = GSTalentUpgradeCost.GetCost(m_Character.TalentLevel + 1, m_Character.affinity, m_Character.rarity);
		// When row 0 has no unlocked column, the screen shows the minimum hero level for this
		// rarity and fills no cost slots.
		if (m_TalentTree.GetUnlockedColumnCount(0, m_Character) < 1)
		{
	        int minimumHeroLevel = GSTalentUnlock.GetHeroLevelForTalentUnlock(m_Character.rarity);
            UIDesaturater.SetDesaturated(m_CreateTalentPointButton.gameObject, true);
            m_RequirementsDescription.text = LocUtil.Localize("TXT_UI_Talents_HeroLevelTooLow", new object[] { minimumHeroLevel });
            m_CreateTalentPointFX.SetActive(false);
			return;
		}
        else if (cost == null || m_Character.TalentLevel >= GSTalentUnlock.GetUnlockedTalentPointCount(m_Character.rarity, m_Character.level))
        {
            UIDesaturater.SetDesaturated(m_CreateTalentPointButton.gameObject, true);
            m_RequirementsDescription.text = LocUtil.Localize("TXT_UI_Talents_TalentLevelCapReached");
            m_CreateTalentPointFX.SetActive(false);
			return;
        }
        m_RequirementsDescription.text = LocUtil.Localize("TXT_UI_Talents_PointsDescription");
		
		var requirements = GSItemMultipurpose.ByNameID(cost.m_CostItemMpNameID);
		{
			// canBuy starts true and is only ever cleared.
			bool canBuy = true;
			// costIndex advances only when a requirement takes a slot, so skipped requirements
			// leave no gap between the visible slots.
			int costIndex = 0;
			if (requirements != null)
				foreach (var req in requirements)
				{
                    // check each requirement and populate UI
                    var multipurposeCost = GSItemMultipurpose.Cost(req.name_id);
                    // The store check runs for every requirement, including those that take no
                    // slot.
                    if (!DB.StoreDB.CanAfford(multipurposeCost, false))
                        canBuy = false;

					// A requirement without an item name is a currency. Only coins are drawn;
					// other currencies affect canBuy alone and take no slot.
					if (req.item_nameid == null)
					{
						if (req.currency_type == LocalUser.CurrencyEnum.coins)
						{
							if (costIndex < m_RequirementContainer.Count)
							{
								m_RequirementContainer[costIndex].SetActive(true);

								m_RequirementIcon[costIndex].SetSprite("Ico_Coin", false);
								m_RequirementIcon[costIndex].gameObject.SetActive(true);

								// The number shown is the user's coins, drawn red when below
								// req.max.
								int userGold = (int)BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.coins];
								m_RequirementNum[costIndex].text = userGold.ToString();
								if (req.max != null && userGold < req.max)
								{
									m_RequirementNum[costIndex].color = ColorConstants.invalidRed;
								}
								else
								{
									m_RequirementNum[costIndex].color = Color.white;
								}
								m_RequirementNum[costIndex].gameObject.SetActive(true);
								
								m_RequirementDiv[costIndex].text = Core.Str.Build(new string[] { "/", req.max.ToString() });
								m_RequirementDiv[costIndex].gameObject.SetActive(true);
								
								long gold = CurrencyManager.getCurrency((int)LocalUser.CurrencyEnum.coins);
								// The animation threshold uses min, then max, then 0. With min
								// 300, max 500 and 400 coins, the number is drawn red but the
								// tween still plays.
								int minCoins = req.min ?? req.max ?? 0;
								if (gold >= minCoins)
								{
									m_RequirementTweens[costIndex].PlayForward();
								}
								else
								{
									m_RequirementTweens[costIndex].Stop();
								}
								
								costIndex++;
							}
						}
						
						continue;
					}
					
					// A name that GSItem cannot resolve is skipped without using a slot.
					var item = GSItem.ByNameId(req.item_nameid);
					if (item != null)
					{
						// Unlike the coin branch, each UI list is bounds-checked separately here.
						if (costIndex < m_RequirementContainer.Count)
						{
							m_RequirementContainer[costIndex].SetActive(true);
						}
						
						if (costIndex < m_RequirementIcon.Count)
						{
							m_RequirementIcon[costIndex].SetSprite(item.img, false);
							m_RequirementIcon[costIndex].gameObject.SetActive(true);
						}

						if (costIndex < m_RequirementNum.Count)
						{
							int itemCount = 0;
							// TryGetValue leaves itemCount at 0 when the user holds none of the
							// item.
							BlitzHelper.currentUser.items.TryGetValue(item.ID, out itemCount);
							m_RequirementNum[costIndex].text = itemCount.ToString();
							if (req.max != null && itemCount < req.max)
							{
								m_RequirementNum[costIndex].color = ColorConstants.invalidRed;
							}
							else
							{
								m_RequirementNum[costIndex].color = Color.white;
							}
							m_RequirementNum[costIndex].gameObject.SetActive(true);
						}
						
						if (costIndex < m_RequirementDiv.Count)
						{
							m_RequirementDiv[costIndex].text = Core.Str.Build(new string[] { "/", req.max.ToString() });
							m_RequirementDiv[costIndex].gameObject.SetActive(true);
						}
						
						if (costIndex < m_RequirementTweens.Count)
						{
							int itemCount = 0;
							BlitzHelper.currentUser.items.TryGetValue(item.ID, out itemCount);
							int minCost = req.min ?? req.max ?? 0;
							if (itemCount >= minCost)
							{
								m_RequirementTweens[costIndex].PlayForward();
							}
							else
							{
								m_RequirementTweens[costIndex].Stop();
							}
						}
						
						costIndex++;
					}
				}

			// check max talent level
			if (m_Character.TalentLevel >= GSTalentUnlock.GetUnlockedTalentPointCount(m_Character.rarity, m_Character.level))
			{
				canBuy = false;
			}

			// The button's grey state and the glow effect both follow canBuy.
			UIDesaturater.SetDesaturated(m_CreateTalentPointButton.gameObject, !canBuy);
			m_CreateTalentPointFX.SetActive(canBuy);
		}
	}

	public void ShowTalentPoints()
	{
		m_TalentLevel.text = m_Character.TalentLevel.ToString();
		// The maximum uses a fixed level of 60, not the character's level, so this figure does not
		// change as the hero levels up.
		m_TalentLevelMax.text = Core.Str.Build(new string[] { "/", GSTalentUnlock.GetUnlockedTalentPointCount(m_Character.rarity, 60).ToString() });
	}
	
	private void SetUpRulesButton()
	{
		if (null != m_RulesButton)
		{
			m_RulesButton.SetTooltip("Talent_Rules");
			m_RulesButtonTween = m_RulesButton.GetComponent<ScaleTween>();
			if (null != m_RulesButtonTween)
			{
                // the tween is a player preference. Hide it if the player has opened it once
                if (BlitzPlayerPrefs.GetInt(s_TALENT_RULES_PREFERENCE_KEY, 0) == 1)
                {
                    // The preference is set to 1 by OnRulesButtonClicked.
                    m_RulesButtonTween.Stop();
                }
                else
                {
                    m_RulesButtonTween.PlayForward();
                }
			}
		}
	}

	public void Refresh()
	{
		// Upgrade notifications are marked dirty before the redraw so alerts elsewhere are
		// recomputed.
		AlertManager.SetDirtyUpgradeNotifications();
		ShowTalentRunes();
		ShowResources();
		ShowTalentPoints();
	}
	
	/// <summary>
	/// Returns false at the first failing requirement and true when the requirements list is null.
	/// For items it also compares owned count with req.max; coins rely only on the store check.
	/// </summary>
	private bool CanAffordTalentPoint()
	{
		var cost = GSTalentUpgradeCost.GetCost(m_Character.TalentLevel + 1, m_Character.affinity, m_Character.rarity);
		var requirements = GSItemMultipurpose.ByNameID(cost.m_CostItemMpNameID);
		if (requirements != null)
			foreach (var req in requirements)
			{
                // check each requirement
                var multipurposeCost = GSItemMultipurpose.Cost(req.name_id);
                if (!DB.StoreDB.CanAfford(multipurposeCost, false))
                    return false;
                if (req.item_nameid != null)
                {
                    var item = GSItem.ByNameId(req.item_nameid);
                    if (item != null)
                    {
                        int itemCount = 0;
                        BlitzHelper.currentUser.items.TryGetValue(item.ID, out itemCount);
                        if (req.max != null && itemCount < req.max)
                        {
                            return false;
                        }
                    }
                }
            }

		return true;
	}
	
	public Color GetColorForAffinity(string affinity)
	{
		// Unknown affinities, or any lookup before Initialize, use the shared ColorConstants
		// colors.
		if (m_ColorConstants != null && m_ColorConstants.ContainsKey(affinity))
		{
			return m_ColorConstants[affinity];
		}
		else
		{
			return ColorConstants.GetAffinityColor(affinity);
		}
	}
	
	#region MonoBehaviour
	private void Update()
	{
		//make sure the hero model from the village is hidden while we're here
		if (!m_Exiting && VillageManager.Instance.m_HeroModelAnchor.gameObject.activeSelf)
		{
			VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(false);
		}
	}
	#endregion
	#region Handlers
	public void OnTalentClicked(GSTalent talent, int row, int index, int level, int maxLevel, bool unlocked)
	{
		// The preset node is taken from the tree by row and column and passed to the popup with
		// the icon's display data.
		var talentPreset = m_TalentTree.GetTalentNode(row, index);
		m_TalentInfoPopup.Initialize(talent, talentPreset, m_Character, level, maxLevel, row, index, unlocked, this);
    }
	
	public void OnResourceClicked()
	{
		Tooltip.Get().OpenTooltip("Get_Talent_Stone_Tooltip");
	}
	
	public void PurchaseTalentPoint()
	{
		// The pending flag blocks repeated taps while a request is outstanding;
		// OnTalentPointPurchased clears it whatever the result.
		if (m_TalentPointPurchasePending)
			return;
		
        // The cap and locked checks return silently, while the cost check below explains itself
        // with a tooltip.
        if (m_Character.TalentLevel >= GSTalentUnlock.GetUnlockedTalentPointCount(m_Character.rarity, m_Character.level))
		{
			return;
		}

		if (m_TalentTree.GetUnlockedColumnCount(0, m_Character) < 1)
		{
			return;
		}

		if (!CanAffordTalentPoint())
		{
			Tooltip.Get().OpenTooltip("Cannot_Afford_Talent_Point_Tooltip");
			return;
		}
		
		m_TalentPointPurchasePending = true;
		ServerManager.Instance.SendMSG_BuyTalentPoint(m_Character.unitID, (resp) =>
		{
			this.OnTalentPointPurchased(resp);
		});
	}
    private void OnTalentPointPurchased(ServerObjects.ServerObj_Response resp)
    {
        m_TalentPointPurchasePending = false;
        // On a null or failed response the flag is cleared, but nothing is redrawn and no effect
        // plays.
        if (resp != null && resp.success)
        {
            ShowPurchaseTalentFX();
            Refresh();
        }
    }

    /// <summary>
    /// The context menu entry lets the effect be triggered from the editor.
    /// </summary>
    [ContextMenu("Do Purchase Talent FX")]
    private void ShowPurchaseTalentFX()
	{
        VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, m_TalentPointsIncreaseFxParent, new Vector3(), 1.0f);

		for (int rowIndex = 0; rowIndex < m_UpgradeZoopTargets.Count; rowIndex++)
		{
			if (m_UpgradeZoopTargets[rowIndex] == null)
				continue;

			// Each target is turned off and then zooped in again so its pop-in animation replays;
			// null entries are skipped.
			m_UpgradeZoopTargets[rowIndex].SetActive(false);
			ZoopAnimation.StartZoop(m_UpgradeZoopTargets[rowIndex], true, null);
		}
	}
	
	public void OnRulesButtonClicked()
	{
		// The stored flag makes SetUpRulesButton stop the tween on later opens.
		BlitzPlayerPrefs.SetInt(s_TALENT_RULES_PREFERENCE_KEY, 1);
		if (m_RulesButtonTween != null)
		{
			m_RulesButtonTween.Stop();
		}
	}
	
	public void OnTalentInfoButtonClicked()
	{
		Tooltip.Get().OpenTooltip("Talent_Point_Info_Tooltip");
	}
	
	public void OnResetClicked()
	{
		// Reset is refused with a tooltip while no talent points are spent.
		if (m_Character.TalentLevel < 1)
		{
			Tooltip.Get().OpenTooltip("Talent_ResetNotAvailable");
			return;
		}

        m_TalentResetAdvancedPopup.Initialize(m_Character, this);
    }

    public void OnExitClicked()
	{
		// Set first so that Update stops hiding the hero model that is shown again below.
		m_Exiting = true;

		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, true, false, true, ReadoutEvent.ReadoutCategory.defaulted);
			VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(true);
		}
		ZoopAnimation.StartZoop(gameObject, false, null);
	}
	#endregion // Handlers

	static subMenu_Talents()
	{
		// The static constructor assigns the preference key once, before any instance uses it.
		s_TALENT_RULES_PREFERENCE_KEY = "TALENT_RULES_OPENED_ONCE";
	}
}
