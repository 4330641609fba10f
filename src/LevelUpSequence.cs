/*
 * Plays the level-up popup: it shows the new level text, places reward and unlock items into fixed
 * slots, and plays a Spine animation whose track-0 time drives the fades and sounds. Init and
 * Reset set up state. AddReward and PopulateUnlocks fill the slot lists and the parallel audio
 * flags. PopulateUnlocks must run before PlaySequence, because the animation name is chosen from
 * m_UnlockCount. Update then reads the running animation every frame to fade in the banner and
 * text. It plays each slot's sound once and handles the case of a lone unlock.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public partial class LevelUpSequence : MonoBehaviour
{

    public void Init(int newLevel)
    {
        // Passing false keeps the local position, rotation and scale, so the popup keeps its
        // authored offset from the main camera.
        transform.SetParent(Camera.main.transform, false);
        Canvas canvas = GetComponent<Canvas>();
        if (canvas != null) canvas.worldCamera = Camera.main;
        sequenceNewGo.gameObject.SetActive(false);
        m_NewLevel = newLevel;
        m_CurrentLevel = 0;

        // Clears the items and counters left from any earlier showing, so new slots fill from
        // index 0.
        Reset();

        // Leaves m_CurrentLevel at the highest level up to newLevel whose reward key the user
        // already holds. For example, if rewards at levels 2 and 4 are both held, it ends at 4.
        // Levels with no reward key are skipped, and it stays 0 if none match.
        for (int i = 1; i <= m_NewLevel; i++)
        {

            int reward = DB.AccountLevelDB.GetAccountLevelData(i).keyID;

            if (reward <= 0)
            {
                continue;
            }
            if (BlitzHelper.currentUser.keys.ContainsKey(reward))
            {
                m_CurrentLevel = i; 
            }

        }
        Debug.LogWarning("currentDisplayLevel: " + m_CurrentLevel);
    }

    public void Reset()
    {
        if (m_SkeletonAnimation != null)
        {
            m_SkeletonAnimation.Reset();
        }

        // Destroy gets the item component rather than its GameObject, so the object is deactivated
        // and the component removed.
        foreach (listItem_GenericItem rewardItem in m_RewardItems)
        {
            rewardItem.gameObject.SetActive(false);
            Object.Destroy(rewardItem);
        }

        m_RewardItems.Clear();

        foreach (listItem_GenericItemNamed unlockItem in m_UnlockItems)
        {
            unlockItem.gameObject.SetActive(false);
            Object.Destroy(unlockItem);
        }

        m_UnlockItems.Clear();

        // The audio flags run parallel to the item lists by index, so they are cleared together.
        m_UnlockAudioPlayed.Clear();
        m_RewardAudioPlayed.Clear();

        m_RewardCount = 0;
        m_UnlockCount = 0;
    }

    public void Close()
    {
        sequenceNewGo.gameObject.SetActive(false);
        Destroy(gameObject);
    }

    /// <summary>
    /// True while the current entry on track 0 has not reached its end time. It is false if no
    /// state or entry exists.
    /// </summary>
    public bool IsAnimating()
    {
        return ((m_SkeletonAnimation.state != null) &&
                (m_SkeletonAnimation.state.GetCurrent(0) != null) &&
                (m_SkeletonAnimation.state.GetCurrent(0).Time < m_SkeletonAnimation.state.GetCurrent(0).EndTime));
    }

    public void FinshAnimation()
    {
        if ((m_SkeletonAnimation.state != null) &&
                (m_SkeletonAnimation.state.GetCurrent(0) != null))
        {
            // Jumps the track-0 entry to its end time, which makes IsAnimating return false.
            m_SkeletonAnimation.state.GetCurrent(0).Time = m_SkeletonAnimation.state.GetCurrent(0).EndTime;
        }
    }

    public void AddReward(listItem_GenericItem rewardItem)
    {
        // Once every slot is used, or the next slot is null, the item is ignored: it stays
        // unparented and is not counted.
        if ((m_RewardCount < m_RewardSlots.Count) &&
        (m_RewardSlots[m_RewardCount] != null))
        {
            RectTransform rewardRT = rewardItem.GetComponent<RectTransform>();
            rewardRT.SetParent(m_RewardSlots[m_RewardCount]);
            rewardRT.localPosition = Vector3.zero;

            rewardRT.rotation = m_RewardSlots[m_RewardCount].rotation;
            // The small scale fits the item to the slot's world-space canvas units.
            rewardRT.localScale = new Vector3(.02f, .02f, .02f);

            m_RewardItems.Add(rewardItem);
            // Adds a matching "sound not yet played" flag at the same index that Update checks.
            m_RewardAudioPlayed.Add(false);
            m_RewardCount++;
        }
    }

    /// <summary>
    /// Builds one prefab item for each unlock string of the level, in slot order, and stops once
    /// all unlock slots are filled. It returns the number of strings for the level, which can be
    /// larger than the number placed.
    /// </summary>
    public int PopulateUnlocks(int level)
    {
        List<string> unlockableStrings = GSLevelUnlock.GetUnlocksForLevel(level);

        if (unlockableStrings == null || unlockableStrings.Count == 0)
        {
            return 0;
        }

        foreach (string unlockableString in unlockableStrings)
        {
            GameObject listItemGO = Instantiate(m_ListItemPrefab);

            listItem_GenericItemNamed unlockItem = listItemGO.GetComponent<listItem_GenericItemNamed>();
            unlockItem.SetupWithSpriteAndName(GSLevelUnlock.SpriteNameForFeature(unlockableString),
                GSLevelUnlock.LocStringForFeature(unlockableString), false, false);
            RectTransform rewardRT = unlockItem.GetComponent<RectTransform>();
            rewardRT.SetParent(m_UnlockSlots[m_UnlockCount]);
            rewardRT.localPosition = Vector3.zero;
            rewardRT.rotation = m_UnlockSlots[m_UnlockCount].rotation;
            rewardRT.localScale = new Vector3(.1f, .1f, .1f);
            m_UnlockItems.Add(unlockItem);
            m_UnlockAudioPlayed.Add(false);
            m_UnlockCount++;

            if (m_UnlockCount >= m_UnlockSlots.Count)
            {
                break;
            }
        }

        // With exactly one unlock, slot 0 is moved aside, made invisible and removed from the
        // Spine tint, so Update's own single-unlock fade controls it. Otherwise the slot is put
        // back at the origin and tinted from the skeleton again.
        if (m_UnlockCount == 1)
        {
            Vector3 offscreenPos = new Vector3(0.75f, 0, 0);
            m_UnlockSlots[0].localPosition = offscreenPos;
            m_UnlockSlots[0].GetComponent<CanvasGroup>().alpha = 0;
            m_UnlockSlots[0].GetComponent<UITintFromSlot>().enabled = false;
        }
        else
        {
            Vector3 onscreenPos = new Vector3(0, 0, 0);
            m_UnlockSlots[0].localPosition = onscreenPos;
            m_UnlockSlots[0].GetComponent<UITintFromSlot>().enabled = true;
        }

        return unlockableStrings.Count;
    }

    public void PlaySequence(int level)
    {
        m_NewLevel = level;
        gameObject.SetActive(true);
        m_IsAnimating = true;
        StartCoroutine(SequenceNew());
    }

    /// <summary>
    /// Starts one showing: it scales the canvas to the viewport, sets the level text, and starts
    /// the animation and confetti, all in the first frame.
    /// </summary>
    IEnumerator SequenceNew()
    {
        Core.Util.ScaleWorldCanvasToViewport(GetComponent<Canvas>(), Camera.main, true, false);
        m_TxtNewUserLvl.gameObject.SetActive(true);
        m_TxtNewUserLvl.text = LocUtil.Localize("TXT_UI_PlayerLevelUp", new object[] { m_NewLevel.ToString() });

        // Banner and text start fully transparent; Update raises their alpha from the animation
        // time.
        if (m_Banner != null)
        {
            Color c = m_Banner.color;
            c.a = 0;
            m_Banner.color = c;

            c = m_TxtNewUserLvl.color;
            c.a = 0;
            m_TxtNewUserLvl.color = c;
        }

		sequenceNewGo.transform.localScale = new Vector3(1f, 1f, 1f);
		sequenceNewGo.gameObject.SetActive(true);

        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_levelup_popup");

        // The number of filled unlock slots chooses the animation clip, for example "Slot_2" for
        // two unlocks.
        m_SkeletonAnimation.AnimationName = string.Format("Slot_{0}", m_UnlockCount);
        m_SkeletonAnimation.Initialize(false);

        if (m_ConfettiRight != null)
        {
            // Clear, then Simulate(0), then Play restarts the confetti from the beginning instead
            // of carrying on earlier particles.
            m_ConfettiRight.Clear();
            m_ConfettiRight.Simulate(0.0f);
            m_ConfettiRight.Play();
        }
        
        if (m_ConfettiLeft != null)
        {
            m_ConfettiLeft.Clear();
            m_ConfettiLeft.Simulate(0.0f);
            m_ConfettiLeft.Play();
        }

        yield return null;
    }

    public void CloseMenu()
    {
        VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_UserLevelPopup);
    }

    /// <summary>
    /// Runs only when a banner exists and track 0 has an entry, using that entry's time as the
    /// clock.
    /// </summary>
    public void Update()
    {
        if (m_Banner != null)
        {
            if (m_SkeletonAnimation.state.GetCurrent(0) != null)
            {
                float delta = m_SkeletonAnimation.state.GetCurrent(0).Time;

                // Lerp clamps its factor, so with a fade duration of 0.5 the alpha is 0.5 at time
                // 0.25 and stays 1 from 0.5 onward.
                float newAlpha = Mathf.Lerp(0, 1.0f, delta / m_BannerFadeDuration);

                Color c = m_Banner.color;
                c.a = newAlpha;
                m_Banner.color = c;

                c = m_TxtNewUserLvl.color;
                c.a = newAlpha;
                m_TxtNewUserLvl.color = c;

                for(int rewardIndex = 0; rewardIndex < m_RewardCount; rewardIndex++)
                {
                    Vector3 rewardSlotParentScale = m_RewardSlots[rewardIndex].parent.transform.localScale;
                    // The sound plays once per slot, on the first frame the animated slot parent
                    // grows wider than 0.11; the flag stops it from repeating.
                    if ((rewardSlotParentScale.x > .11) && !m_RewardAudioPlayed[rewardIndex])
                    {
                        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_victorypanel_character_levelup");
                        m_RewardAudioPlayed[rewardIndex] = true;
                    }
                }

                for (int unlockIndex = 0; unlockIndex < m_UnlockCount; unlockIndex++)
                {
                    Vector3 unlockSlotParentScale = m_UnlockSlots[unlockIndex].parent.transform.localScale;
                    // Unlock slots use a different threshold: their parent scale must pass 1.01.
                    if ((unlockSlotParentScale.x > 1.01) && !m_UnlockAudioPlayed[unlockIndex])
                    {
                        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_reward_zoomin");
                        m_UnlockAudioPlayed[unlockIndex] = true;
                    }
                }

                if (m_UnlockCount == 1)
                {
                    if (delta > m_SingleUnlockFadeStart)
                    {
                        // For example, with fade start 1 and duration 1, time 1.1 gives alpha 0.1.
                        // The scale then shrinks from 0.4 to 0.1 over only 20% of the duration, so
                        // it is 0.25 at that same moment.
                        float unlockFade = Mathf.Lerp(0, 1.0f, (delta - m_SingleUnlockFadeStart) / m_SingleUnlockFadeDuration);
                        m_UnlockSlots[0].GetComponent<CanvasGroup>().alpha = unlockFade;
                        float unlockScale = Mathf.Lerp(.4f, .1f, (delta - m_SingleUnlockFadeStart) / (m_SingleUnlockFadeDuration * 0.2f));
                        m_UnlockSlots[0].localScale = new Vector3(unlockScale, unlockScale, unlockScale);
                    }
                    else
                    {
                        // Until the fade start, the lone unlock stays hidden.
                        m_UnlockSlots[0].GetComponent<CanvasGroup>().alpha = 0;
                    }
                }
            }
        }
    }

    public void OnInfoClicked()
    {
        m_TxtNewUserLvl.text = "INFO";
    }
}
