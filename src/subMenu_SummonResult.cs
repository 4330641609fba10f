/*
 * Shows the result panel after a hero summon. Setup fills the name, rarity, story, affinity icon
 * and skill boxes from the summoned Character, then picks the duplicate or new-hero layout and how
 * long it lasts. SetMenuState hides every section before enabling the chosen one, and for a new
 * hero it starts the delayed Spine banner coroutine. For duplicates, Setup records the old and new
 * hero-piece counts, and each external call to PerformHeroPieceIncrease steps the shown count and
 * rank bar from old toward new. CloseMenu first skips a running summon, otherwise hands control
 * back to the parent summoner menu and may show a rating prompt once per session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public partial class subMenu_SummonResult : SubMenu, IGameMenu  
{
    public subMenu_SummonResult() : base()
    {
        rateTitle = string.Empty;
        // Stays -1 until Setup reads the owned piece count for a duplicate.
        m_NewPieceCount = -1;
    }

	/// <summary>
	/// Waits three seconds, then shows the banner and text and plays each Spine "animation" track
	/// once, the banner at half speed; SetMenuState hides both just before starting this, so they
	/// appear only after the delay.
	/// </summary>
	IEnumerator NewHeroTextAnimation()
	{
		yield return new WaitForSeconds(3f);

        m_NewBanner.SetActive(true);
        m_NewHeroTextObject.SetActive(true);

		newHeroTextAnimation.state.SetAnimation(0, "animation", false).timeScale = 1f;
		newHeroAnimation.state.SetAnimation(0, "animation", false).timeScale = 0.5f;

		yield return null;
	}

	void SetMenuState(MenuState ms)
	{
		//hide everything and show the isolated state we want. (easy way to prevent some minor bugs)
		m_DuplicateResultSection.SetActive(false);
		m_HeroInfoBasicSection.SetActive(false);
		m_SkillSection.SetActive(false);

        // SetMenuState runs several times per result (twice in Setup, again on each skills
        // toggle), so m_doHeroAnim makes the banner coroutine start only once per new hero; Setup
        // resets it.
        if (m_newHero && !m_doHeroAnim)
        {
            m_NewBanner.SetActive(false);
			m_NewHeroTextObject.SetActive(false);
			StartCoroutine(NewHeroTextAnimation());
			m_doHeroAnim = true;
        }
		else if(!m_newHero)
		{
			m_doHeroAnim = false;
		}
		
		switch (ms)
		{
			case MenuState.heroInfo:
			{
				m_HeroInfoBasicSection.SetActive(true);
				m_HeroInputBlocker.SetActive(false);
			}
			break;

			case MenuState.heroDuplicate:
			{
				m_HeroInfoBasicSection.SetActive(true);
				m_DuplicateResultSection.SetActive(true);
				m_HeroInputBlocker.SetActive(false);
			}
			break;

			// Only the skill section is zoomed open here; the info sections stay hidden by the
			// reset above.
			case MenuState.heroSkills:
			{
				ZoopAnimation.StartZoop(m_SkillSection.gameObject, true);
                break;
			}
		}
	}

	public void Setup( Character c, bool duplicate, int heroPieceQuantity ) //this setup function can only be accessed from the submenu controller menu. Nowhere else!
	{
        m_NewBanner.SetActive(false);
		m_NewHeroTextObject.SetActive(false);
        m_doHeroAnim = false;

		// The Spine components are fetched before SetMenuState, whose first call can already start
		// the banner coroutine, and the object is activated first because a coroutine cannot start
		// on an inactive object.
		newHeroAnimation = m_NewBanner.GetComponent<SkeletonAnimation>();
		newHeroTextAnimation = m_NewHeroTextAnimationParent.GetComponent<SkeletonAnimation>();
		
		m_RankBar.fillAmount = 0;
		gameObject.SetActive(true);
        m_newHero = !duplicate;
		SetMenuState(MenuState.hideAll);
		
        m_MainBg.SetActive(false);
		m_activated = true;

        //rate us box trigger
		if(c.rarity > Character.Rarity.Epic)
		{
            // Keeps the highest-rarity character above Epic seen so far, so rateTitle may name an
            // earlier, rarer summon rather than c.
            if (lastSummonedCharacter == null)
            {
                lastSummonedCharacter = c;
            }
            else
            {
                if (lastSummonedCharacter != null && c.rarity > lastSummonedCharacter.rarity)
                {
                    lastSummonedCharacter = c;
                }
            }
			rateTitle = lastSummonedCharacter.localizedRarityName.ToUpper() + " " + I2.Loc.ScriptLocalization.TXT_SCRIPTS_Summoner_Summon.ToUpper();
            summonedEpicOrBetter = true;
		}

		m_Rarity2.text = c.localizedRarityName.ToUpper();
		m_RarityBanner.color = c.rarityColor;
		m_PropertyImage.SetSprite(GSCharacter.ByClassID(c.classID).affinityImage);

		m_TxtName.text = c.localizedDisplayName.ToUpper();
		m_TxtBottom.text = c.localizedName.ToUpper();
		m_TxtDescFront.text = c.localizedStory;
		// The affinity icon's x offset depends on the uppercase name length, e.g. a 5-letter name
		// gives -157 and 9 or more letters give -272.
		float usXlocation = -205;
		if (m_TxtName.text.Length <= 4) usXlocation = -127;
		else if (m_TxtName.text.Length <= 6) usXlocation = -157;
		else  if (m_TxtName.text.Length <= 7) usXlocation = -184.7f;
		else  if (m_TxtName.text.Length <= 8) usXlocation = -212;
		else usXlocation = -272;




		m_PropertyImage.GetComponent<RectTransform>().anchoredPosition = new Vector3(usXlocation,m_PropertyImage.GetComponent<RectTransform>().anchoredPosition.y);

		SetupSkillsDisplay( c );

		if (duplicate)
		{
			//create some time for the animation (summon portal HAS to be set active before this function can be called.
			m_Duration = m_SummonPortal.m_SummonDuration + 1.6f;

			m_TxtDescFront.text = String.Empty;

			SetMenuState(MenuState.heroDuplicate);
			// A null cost means there is no further rank-up, so the count is shown alone and the
			// bar is full.
			m_RankupCraftReq = GSCharacterRankUp.GetRankUpCosts(c);

			// If the token item has no inventory entry, the piece counts and text are left as they
			// were.
			if (BlitzHelper.currentUser.items.ContainsKey(c.tokenItemID))
			{
				if (m_RankupCraftReq != null)
				{
					m_NewPieceCount = BlitzHelper.currentUser.items[c.tokenItemID];
					// The starting count is owned minus just gained, e.g. 30 owned and 10 gained
					// show "20 / 50" with the bar at 0.4 when 50 are needed.
					m_OldPieceCount = m_NewPieceCount - heroPieceQuantity;
					m_CurrentPieceCount = m_OldPieceCount;

					txtHeroPieces.text = m_OldPieceCount + " / " + m_RankupCraftReq.tokenQuantity;

					float pct = m_OldPieceCount / (float) m_RankupCraftReq.tokenQuantity;
					SetRankBarFill(Mathf.Clamp(pct, 0, 1f));
				}
				else
				{
					m_NewPieceCount = BlitzHelper.currentUser.items[c.tokenItemID];
					m_OldPieceCount = m_NewPieceCount - heroPieceQuantity;
					m_CurrentPieceCount = m_OldPieceCount;

					txtHeroPieces.text = m_OldPieceCount.ToString();
					SetRankBarFill(1f);
				}
			}
		}
		else
		{
			m_Duration = m_SummonPortal.m_SummonDuration + 0.8f;
			SetMenuState(MenuState.heroInfo);
		}
	}
	
	/// <summary>
	/// Each call adds (new - old) / m_TokenCount, so after m_TokenCount calls the display reaches
	/// the new count, e.g. 20 to 30 over 5 tokens adds 2 per call. The text truncates to an int,
	/// and the bar divides by at least 1 when there is no rank-up cost.
	/// </summary>
	public void PerformHeroPieceIncrease()
	{
		int maxValuePieceCount = m_RankupCraftReq != null ? m_RankupCraftReq.tokenQuantity : 0;
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_hero_token_collect");
		float adjustValue = m_NewPieceCount - m_OldPieceCount;

		m_CurrentPieceCount += adjustValue / m_TokenCount;
		txtHeroPieces.text = ((int) m_CurrentPieceCount).ToString();
		txtHeroPieces.text += m_RankupCraftReq == null ? string.Empty : " / " + maxValuePieceCount;

		{
			float pct = m_CurrentPieceCount / Mathf.Max((float)maxValuePieceCount, 1);
			SetRankBarFill(Mathf.Clamp(pct, 0, 1f));
		}
	}

	/// <summary>
	/// Fills at most three boxes, and no more than m_SkillBoxes holds, with visible skills whose
	/// current tier needs awakening of 1 or less; all boxes are hidden first.
	/// </summary>
	void SetupSkillsDisplay( Character c )
	{
		int boxIndex = 0;

		for (int sBox = 0; sBox < m_SkillBoxes.Length; sBox++)
			m_SkillBoxes[sBox].gameObject.SetActive(false);

		foreach (var kv in c.visibleRawSkills)
		{
			if (boxIndex >= m_SkillBoxes.Length)
				break;

			if (boxIndex >= 3)
				continue;

			var skillTiers = kv.Value;
			// We don't have to check for duplicates because we sort by unlock, and getting the
			// last item unlocked will give us the correct one by itself.
			skillTiers.Sort((x, y) => x.awakenLevel.CompareTo(y.awakenLevel));
			// After sorting by awakenLevel, this picks the highest tier the character has reached,
			// falling back to the lowest tier.
			GSSkill gsSkill = skillTiers.FindLast(x => (int)x.awakenLevel <= c.awakenedLevel);

			if (gsSkill == null)
				gsSkill = skillTiers[0]; //if gsSkill is null, return base skill

			if ((int)gsSkill.awakenLevel > 1)
				continue;

			Skill skill = Skill.FromStaticSkill(gsSkill, c);

			m_SkillBoxes[boxIndex].gameObject.SetActive(true);
			m_SkillBoxes[boxIndex].Setup(skill);
			m_ContextualTooltips[boxIndex].Setup(gsSkill);

			boxIndex++;
		}
	}

    public override void CloseMenu()
    {
		// While the portal is summoning, a close press only skips the sequence and the menu stays
		// open.
		if (m_SummonPortal.IsSummoning())
		{
			m_SummonPortal.SkipSequence();
			return;
		}
		// During the intro tutorial, closing is blocked until five checkpoints are cleared.
		if (IntroTutorialManager.isTutorial && IntroTutorialManager.checkpointsCleared < 5)
		{
			Debug.LogWarning("CloseMenu is tutorial blocked!");
			return;
		}

		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		menu_HeroSummoner parent = GetComponentInParent<menu_HeroSummoner>();
		parent.ResultMenuClosed();//open Summoner menu

		m_SummonPortal.HideModels();

		// If in this close menu call, id trigger rate us stuff and if it is epic or higher the first time, show the box
		// If the menu closes, clear out the summonedEpicOrBetter variable so nothing is shown it the user skips the rate us box
   		if (!VillageManager.Instance.hasSeenRateUsThisSession && summonedEpicOrBetter )
        {
            // The session flag is set before the CanRate check, so only one attempt is made per
            // session even when rating is unavailable.
            VillageManager.Instance.hasSeenRateUsThisSession = true;
			if(Rating.CanRate())
			{
				PaperPlaneTools.RateBox.Instance.Show(rateTitle, I2.Loc.ScriptLocalization.TXT_SCRIPTS_RateBox_LikeDarkMoon, I2.Loc.ScriptLocalization.TXT_SCRIPTS_RateBox_RateUs, I2.Loc.ScriptLocalization.TXT_SCRIPTS_RateBox_NotNow, null);
            	Rating.Rate();
			}
            summonedEpicOrBetter = false;
        }
		
		base.CloseMenu();
    }

	public void Button_OpenSkills()
	{
		// Toggles the skill section: shows it if hidden, otherwise returns to the duplicate or
		// new-hero layout.
		MenuState nextMenuState = !m_newHero ? MenuState.heroDuplicate : MenuState.heroInfo;
		SetMenuState( !m_SkillSection.activeInHierarchy ? MenuState.heroSkills : nextMenuState );
	}

	private void SetRankBarFill (float pct)
	{
		m_RankBar.fillAmount = pct;
	}

    public void Show()
    {
        //zoop open window
        ZoopAnimation.StartZoop(m_Zoop.gameObject, true);

    }

    public void ChangeTopConfig()
	{
		if(VillageManager.Instance != null)
		{
		}
	}
}
