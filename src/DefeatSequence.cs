/*
 * Builds and shows the defeat panel. Setup makes sure each hero of the battle that the current
 * user owns has an XP entry, zero if none was recorded. It then spawns one reward list item per
 * entry, with multipliers taken from the server response, picks random localized texts, fades the
 * panel in and starts the XP bar animation. Awake hides the map button, and Setup shows it except
 * in tutorial battles. OnDestroy stops the looping XP sounds and clears the spawned items.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public partial class DefeatSequence : MonoBehaviour
{
	/// <summary>
	/// Assigns the correct Defeat Line message and sets up rewards
	/// </summary>
	public void Setup(ServerObj_Response respObj)
	{
		if (BattleManager.Instance().isTutorialBattle) {
			m_WorldMapButton.gameObject.SetActive(false);
		} else {
			m_WorldMapButton.gameObject.SetActive(true);
		}
		// The battle may end with no XP recorded, so an empty map is created before heroes are
		// added to it.
		if (BattleOverData.unitExpGained == null)
		{
			BattleOverData.unitExpGained = new Dictionary<int, int>();
		}
		foreach ( Character hero in BattleInitData.heroes )
		{
			// Heroes the user does not own are skipped, and existing entries keep their gained XP;
			// all others are listed with 0 XP.
			if (!BattleOverData.unitExpGained.ContainsKey(hero.unitID) && BlitzHelper.currentUser.units.ContainsKey(hero.unitID) )
			{
				BattleOverData.unitExpGained.Add(hero.unitID, 0);
			}
		}
		foreach (int unitID in BattleOverData.unitExpGained.Keys)
		{
			// TryGetValue leaves a multiplier at 0 when the unit has no entry, so an absent map
			// and an absent unit both mean no extra multiplier.
			float extraXPMultFromIndividualEffect = 0f, extraXPMultFromVIPBoost = 0f;
			if (respObj.xpMultipliersApplied != null) respObj.xpMultipliersApplied.TryGetValue(unitID, out extraXPMultFromIndividualEffect);
			if (respObj.vipXpMultipliersApplied != null) respObj.vipXpMultipliersApplied.TryGetValue(unitID, out extraXPMultFromVIPBoost);
			
			GameObject obj = Instantiate(m_RewardUnitListItemPrefab);
			listItem_RewardUnit unitItem = obj.GetComponent<listItem_RewardUnit>();
			unitItem.Setup(BlitzHelper.currentUser.units[unitID], BlitzHelper.currentUser.units[unitID].displayExp, BattleOverData.unitExpGained[unitID], extraXPMultFromIndividualEffect, extraXPMultFromVIPBoost);
			m_RewardUnits.Add(unitItem);
			// SetParent with false keeps the prefab's local layout instead of its world position.
			unitItem.transform.SetParent(m_UnitRewardArea, false);
			unitItem.transform.localScale = new Vector3(.7f, .7f, .7f);
			LayoutElement layoutElem = unitItem.gameObject.AddComponent<LayoutElement>();
			layoutElem.preferredWidth = 140;
			// Height drives width at a 0.65 ratio, so each item keeps its shape inside the layout
			// group.
			AspectRatioFitter aspectFit = unitItem.gameObject.AddComponent<AspectRatioFitter>();
			aspectFit.aspectRatio = 0.65f;
			aspectFit.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
		}
		
		ZoopAnimation.StartZoop(m_ChatBubble.gameObject, true);
		List<string> messageOptions = new List<string>() { "TXT_UI_Battle_Defeated_Whisperer", "TXT_UI_Battle_Defeated_Whisperer2", "TXT_UI_Battle_Defeated_Whisperer3" };
		List<string> helpOptions = new List<string>() { "TXT_UI_DefeatHelpText", "TXT_UI_DefeatHelpText2", "TXT_UI_DefeatHelpText3"};
		// The integer Range excludes its upper bound, so each index is 0, 1 or 2, matching the
		// three options in each list.
		int ranMessage = Random.Range(0,3);
		int ranHelp = Random.Range(0,3);
		chatBubbleText.gameObject.SetActive(true);
		helpText.gameObject.SetActive(true);
		LocUtil.LocalizeAndAssignText(chatBubbleText, messageOptions[ranMessage]);
		LocUtil.LocalizeAndAssignText(helpText, helpOptions[ranHelp]);
		gameObject.SetActive(true);
		canvasGroup.DOFade(1.0f, 0.5f);
		// Started after the panel is activated, because a coroutine cannot start on an inactive
		// object.
		StartCoroutine(DoAnimSequence());

		ZoopAnimation.StartZoop(m_WorldMapButton.gameObject, true);
	}

	public void ButtonMap()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		Singleton<PostBattleClearManager>.Instance.EnterVillage();
	}

	IEnumerator AnimUnitXP()
	{
		// Animates every child of the reward area, which are the items Setup parented there.
		foreach (Transform t in m_UnitRewardArea) {
			t.GetComponent<listItem_RewardUnit>().StartAnim ();
		}
		// Holds the sequence for one base XP bar duration so the bars can finish.
		yield return new WaitForSeconds(RewardXPBar.BASE_ANIMATION_DURATION);
	}

	IEnumerator DoAnimSequence()
	{
		yield return StartCoroutine(AnimUnitXP());
	}

	void Awake() {
		m_WorldMapButton.gameObject.SetActive(false);
	}

	void OnDestroy() {
		// The audio singleton may already be gone during teardown, so it is checked before sounds
		// are stopped.
		if (AudioManager.Exists())
		{
			Singleton<AudioManager>.Instance.StopSound("ui_victorypanel_playerxp_count_loop", 0.1f);
			Singleton<AudioManager>.Instance.StopSound("ui_victorypanel_characterxp_count_loop", 0.1f);
		}

		foreach (listItem_RewardUnit r in m_RewardUnits)
		{
			Destroy(r);
		}
		m_RewardUnits.Clear ();
	}
}
