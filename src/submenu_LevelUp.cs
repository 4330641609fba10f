/*
 * Plays the level-up popup animation. ShowLevelUp activates the object, which runs OnEnable to
 * record the slide targets' anchored positions. It then stores the experience range and starts
 * LevelUpAnimation. That coroutine scales the model up by 1.4 and fades the listed images over 0.3
 * s, then starts the experience gauge and the per-stat counters. Finally it scales back and
 * restores the colors. OnDisable stops the tick sound and restores the recorded positions. The
 * shared okayClicked flag, set by ButtonOkay, lets the player cut the first phase short.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Core;
using DG.Tweening;

public partial class submenu_LevelUp : GameMenu, IGameMenu
{
	public void ShowLevelUp(Character character, GameObject model, int startingTotalExp, int endingTotalExp)
	{
		gameObject.SetActive(true);
		this.startingTotalExp = startingTotalExp;
		this.endingTotalExp = endingTotalExp;
		StartCoroutine(LevelUpAnimation(character, model));
		// Cleared for each showing, so a click left over from an earlier popup does not end the
		// first phase.
		okayClicked = false;
	}

    protected override void OnEnable()
    {
		base.OnEnable();
		// A fresh dictionary on each enable, so positions reflect the layout at this activation.
		originalPositions = new Dictionary<RectTransform, Vector2>();
        // Save the original position of everything we will modify:
        List<List<RectTransform>> slideDirectionsToProcess = new List<List<RectTransform>>() { toSlideLeft, toSlideRight, toSlideRight };
        foreach (List<RectTransform> direction in slideDirectionsToProcess)
        {
            foreach (RectTransform t in direction)
            {
                originalPositions[t] = t.anchoredPosition;
            }
        }
    }

    protected override void OnDisable()
    {
        if (m_levelUpTickSound != null)
        {
            Singleton<AudioManager>.Instance.StopSound(m_levelUpTickSound, .1f);
            m_levelUpTickSound = null;
        }

        // Reset everything back to its original state:
        if (originalPositions != null)
        {
            List<List<RectTransform>> slideDirectionsToProcess = new List<List<RectTransform>>() { toSlideLeft, toSlideRight, toSlideRight };
            foreach (List<RectTransform> direction in slideDirectionsToProcess)
            {
                foreach (RectTransform t in direction)
                {
                    // Each transform must have been recorded in OnEnable, or the indexer throws.
                    // The null check covers a disable that happens before any enable.
                    t.anchoredPosition = originalPositions[t];
                }
            }
        }
        base.OnDisable();
    }

    IEnumerator LevelUpAnimation(Character character, GameObject model)
	{
		float duration;
		// A square-root curve front-loads the growth: t = 0.25 already gives 0.5 of the scale
		// change.
		Func<float, float> easeOutBack = t => Mathf.Pow(t, .5f);
		Func<float, float> easeOut = t => GameUtil.CubicBezier(t, .19f, 1.43f, .63f, .95f);
		Dictionary<Image, Color> originalColors = toFadeOut.ToDictionary(x => x, x => x.color);
		// Same RGB with alpha 0, so Color.Lerp fades opacity only.
		Dictionary<Image, Color> fadedColors = toFadeOut.ToDictionary(x => x, x => new Color(x.color.r, x.color.g, x.color.b, 0f));

		// Enlarge character image
		// Hide fade-out elements
		Vector3 modelStartScale = model.transform.localScale;
		// For example, a model at scale 1 grows to 1.4.
		Vector3 modelHighScale = model.transform.localScale * 1.4f;
		duration = .3f;
		// The third argument stops the phase early once Okay is clicked. The shrink phase still
		// starts from modelHighScale, so the model may jump to it.
		yield return Core.Util.DoForDuration(duration, t => {
			model.transform.localScale = Vector3.LerpUnclamped(modelStartScale, modelHighScale, easeOutBack.Invoke(t));
			toFadeOut.ForEach(x => x.color = Color.Lerp(originalColors[x], fadedColors[x], t));
		}, ()  => okayClicked);
		
		AnimateExpGauge();
		
		List<RectTransform> toCoIn = new List<RectTransform>() { m_HP, m_EXPProgress, m_ATK, m_DEF, m_MOVE };
		// Each stat counter runs as its own coroutine, given its index and the list. They are not
		// awaited, so they run alongside the shrink phase.
		for (int i = 0; i < toCoIn.Count; i++)
		{
			StartCoroutine(itemCounter(i, toCoIn));
		}

		var textFunc = new Func<RectTransform, float>(t => Core.Util.ScreenRectForRectTransform(t).xMax);
		// Reverse enlarge character image and show fade-out elements

		duration = .3f;
		yield return Core.Util.DoForDuration(duration, t => {
			// LerpUnclamped applies the curve's output as-is, even outside 0 to 1.
			model.transform.localScale = Vector3.LerpUnclamped(modelHighScale, modelStartScale, easeOut.Invoke(t));
			toFadeOut.ForEach(x => x.color = Color.Lerp(fadedColors[x], originalColors[x], t));
		});

		// The field is cleared after stopping the sound, so OnDisable does not stop it a second
		// time.
		if (m_levelUpTickSound != null)
        {
            Singleton<AudioManager>.Instance.StopSound(m_levelUpTickSound, .1f);
            m_levelUpTickSound = null;
        }

		yield return null;
	}

	IEnumerator MoveRectTransform(RectTransform rt, Vector3 endPos, float duration, Func<float, float> timeFunc)
	{
		Vector2 startPos = rt.anchoredPosition;
		yield return Core.Util.DoForDuration(duration, t =>
		{
			// The Vector3 lerp is cast to Vector2, so the z of endPos is dropped.
			rt.anchoredPosition = (Vector2)Vector3.LerpUnclamped(startPos, endPos, timeFunc(t));
		});
	}

	public void ButtonOkay()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		// This only sets the flag, which the first phase's skip check reads while it runs.
		okayClicked = true;
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			// Hides the top bar's root, quick loot, friends, items and extra items, and keeps
			// username, currency, options, quests, stamina and chat.
			VillageManager.Instance.SetTopVisible(
				rootIsVisible:		false,
				showUsername:		true,
				showCurrency:		true,
				showOptions:		true,
				showQuestButton:	true,
				showPVEStam:		true,
				showChat:			true,
				showQuickLoot:		false,
				overrideSorting:	false,
				showExtraItems:		false,
				readoutCategory:	ReadoutEvent.ReadoutCategory.defaulted,
				showFriends:		false,
				showItem:			false,
				hideCoins:			false);
		}
	}
}
