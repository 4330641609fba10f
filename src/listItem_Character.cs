/*
 * Drives one hero tile in a grid, bound from a HeroGridData. When the data carries an owned
 * Character, Setup shows token progress toward the next rank. Otherwise it binds a static
 * GSCharacter, greys the portrait and lets SetState show a state flag, a limited-time countdown or
 * the keys that can summon the hero. Each path stores its own tap callback and clears the other,
 * so Tapped calls only the callback of the latest Setup. Update refreshes the countdown each frame
 * while the bound hero's state is LimitedTime.
 */
using DB;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class listItem_Character : MonoBehaviour, ScrollBox2ListItem<HeroGridData>
{
    public SimpleCharacterPortrait characterPortrait;
    public UIDesaturater desaturater;
    public ProgressBarBehaviour rankProgressBar;
    public Text heroPiecesText;
    public TooltipButton tooltipButton;

    private Action<Character> m_OnTapUnlocked;
    private Action<GSCharacter> m_OnTapLocked;
    private Character m_Character;
    private GSCharacter m_StaticCharacter;

    public Text m_NotificationText;
    public Image m_NotificationFlag;
    public Sprite[] m_NotificationFlagImages;
    public Text m_LimitedTimeTimer;

    public GameObject m_ObtainFromKey;

    private string m_CurrentTimerTime;
    private HeroGridData m_HeroGridData;
    private List<GameObject> m_KeyInstances = new List<GameObject>();

    /// <summary>
    /// Interface entry point: whether an owned Character is present decides which overload runs.
    /// </summary>
    public void Setup(HeroGridData heroGridData)
    {
        m_HeroGridData = heroGridData;

        if(heroGridData.Character != null)
        {
            // Will be unclocked
            Setup(m_HeroGridData.Character, m_HeroGridData.OnCharacterTapped);
        }
        else
        {
            // Will be locked
            Setup(m_HeroGridData.StaticCharacter, true, m_HeroGridData.OnStaticCharacterTapped);
        }
    }

    /// <summary>
    /// Owned-hero path. Both character fields point to the same object, so GetCharacterAffinity and
    /// Update still find a static record. The limited-time timer and key row left over from an
    /// earlier binding are hidden here.
    /// </summary>
    private void Setup(Character c, Action<Character> onTap)
    {
        NotificationHandler.SetAssociatedID(this.gameObject, c.unitID);

        m_OnTapUnlocked = onTap;
        m_OnTapLocked = null;
        m_Character = c;
        m_StaticCharacter = c;
        m_NotificationFlag.gameObject.SetActive(false);
        rankProgressBar.transform.parent.gameObject.SetActive(true);
        m_LimitedTimeTimer.transform.parent.gameObject.SetActive(false);
        m_ObtainFromKey.transform.parent.gameObject.SetActive(false);
        characterPortrait.InitializeCharacter(c);
        tooltipButton.SetTooltip("HeroTokenLocked");
        heroPiecesText.text = GetHeroPiecesText(m_Character.classID, m_Character.rank);
        rankProgressBar.SetCurrentFill(0);

        // Fill is owned tokens over the tokens needed for the next rank, clamped to 0..1: owning
        // 30 of 50 gives 0.6, and owning 80 gives 1. The bar stays at 0 when there is no rank-up
        // cost or the user holds none of the token item.
        GSCharacterRankUp rankUpCost = GSCharacterRankUp.GetRankUpCosts(c);
        
        if (rankUpCost != null)
        {
            if (BlitzHelper.currentUser.items.ContainsKey(c.tokenItemID))
            {
                float fill = Mathf.Clamp((float)(BlitzHelper.currentUser.items[c.tokenItemID]) / rankUpCost.tokenQuantity, 0, 1);
                rankProgressBar.SetCurrentFill(fill);
            }
        }

        // There are no desaturation cases where we're using a real character
        desaturater.SetGreyscaled(false);
    }

    /// <summary>
    /// Not-owned path, which can also be called directly. It hides notification objects and reads
    /// the pieces count for the static class. SetState may later undo the greyscale for
    /// limited-time or key-summonable heroes.
    /// </summary>
    public void Setup(GSCharacter gsCharacter, bool desaturated = true, Action<GSCharacter> onTap = null, bool newHero = false)
    {
        NotificationHandler.HideNotificationObjects(this.gameObject);
        m_Character = null;
        m_StaticCharacter = gsCharacter;
        m_OnTapLocked = onTap;
        m_OnTapUnlocked = null;
        characterPortrait.InitializeStaticCharacter(gsCharacter);
        tooltipButton.SetTooltip("SummonInfo");
        heroPiecesText.text = GetHeroPiecesText(m_StaticCharacter.classID, 1);
        
        desaturater.SetGreyscaled(desaturated);
        rankProgressBar.SetCurrentFill(0);
        
        SetState(gsCharacter, newHero);
    }

    public void Tapped()
    {
        // Only one of these may be non-null at any time
        if (m_OnTapUnlocked != null)
        {
            m_OnTapUnlocked(m_Character);
        }
        else if (m_OnTapLocked != null)
        {
            m_OnTapLocked(m_StaticCharacter);
        }
    }

    /// <summary>
    /// Returns the user's count of the class's token item as text. A missing inventory entry reads
    /// as 0 because TryGetValue leaves the default. An unknown class logs an error and yields the
    /// int.MaxValue string.
    /// </summary>
    private string GetHeroPiecesText(int classID, int rank)
    {
        // Check if static character
        GSCharacter character = GSCharacter.ByClassID(classID);
        if (character == null)
        {
            Debug.LogError("listItem_Character.GetHeroPiecesText: Couldn't find token item id for class id " + classID + ".");
            return int.MaxValue.ToString();   // need an error value that would be distinct
        }
        else
        {
            int numPieces = 0;
            BlitzHelper.currentUser.items.TryGetValue(character.tokenItemID, out numPieces);
            return numPieces.ToString();
        }

    }

    /// <summary>
    /// Picks the flag sprite by the numeric value of heroState and falls back to index 0 when the
    /// array has no entry for it. For example, a state value of 5 with four sprites uses sprite 0.
    /// The flag is then shown for every state except None, and Hidden deactivates the whole tile.
    /// </summary>
    public void SetState(GSCharacter c, bool newHero = false)
    {
        int currentState = (int)c.heroState;

        // Error handling
        if (currentState >= m_NotificationFlagImages.Length)
        {
            currentState = 0;
        }

        m_NotificationFlag.sprite = m_NotificationFlagImages[currentState];

        switch (c.heroState)
        {
            case HeroState.New:
                gameObject.SetActive(true);
                LocUtil.AssignText(m_NotificationText, I2.Loc.ScriptLocalization.TXT_UI_Summoner_NEWHERO);
                break;
            case HeroState.ComingSoon:
                gameObject.SetActive(true);
                LocUtil.AssignText(m_NotificationText, I2.Loc.ScriptLocalization.TXT_SCRIPTS_HeroGrid_ComingSoon);
                break;
            case HeroState.Locked:
                gameObject.SetActive(true);
                LocUtil.AssignText(m_NotificationText, I2.Loc.ScriptLocalization.TXT_SCRIPTS_ListItemCharacter_EventOnly);
                break;
            case HeroState.LimitedTime:
                gameObject.SetActive(true);
                LocUtil.AssignText(m_NotificationText, I2.Loc.ScriptLocalization.TXT_SCRIPTS_ListItemCharacter_LimitedTime);
                // The countdown appears only when the caller passes newHero, which also hides the
                // progress bar and restores colour; otherwise only the label changes.
                if (newHero)
                {
                    m_LimitedTimeTimer.transform.parent.gameObject.SetActive(true);
                    GSCharacterEvent charEvent = GSCharacterEvent.ByClassId(c.classID);
                    CharacterEvent evt = GSSchedule.GetSchedulableByItem<CharacterEvent>(charEvent.CharacterID);
                    if (evt != null)
                    {
                        // Remaining time is the schedule end minus the current DB time, truncated
                        // to whole seconds. When no schedule is found for the event, the text is
                        // left as it was.
                        m_LimitedTimeTimer.text = TimeStringConverter.SecToString((int)(evt.schedule.end - DBTimeHelper.GetCurrentDBDateTime()).TotalSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
                    }
                    rankProgressBar.transform.parent.gameObject.SetActive(false);
                    desaturater.SetGreyscaled(false);
                }
                break;
            case HeroState.InKeys:
                gameObject.SetActive(true);
                LocUtil.AssignText(m_NotificationText, I2.Loc.ScriptLocalization.TXT_SCRIPTS_ListItemCharacter_InKeys);
                m_ObtainFromKey.transform.parent.gameObject.SetActive(true);
                // Destroys clones from an earlier binding first, so repeated setups do not pile up
                // key icons.
                foreach (GameObject oldInstance in m_KeyInstances)
                {
                    Destroy(oldInstance);
                }
                m_KeyInstances.Clear();
                var keys = GSSummonKey.KeysThatSummonHero(c.id);

                int keysAdded = 0;
                foreach (var key in keys)
                {
                    // Keys with a hidden value below 1 get no icon.
                    if(key.hidden < 1)
                    {
                        continue;
                    }

                    // we are limiting the images to 3 max
                    if(keysAdded > 2)
                    {
                        break;
                    }
                    GSItem item = null;

                    item = ItemDB.GetItem(key.itemID);

                    if(item != null && item.ID != 0)
                    {
                        // Each icon is a clone of the m_ObtainFromKey template placed under the
                        // same parent. Only clones that have a SpriteSwapper count toward the
                        // limit.
                        GameObject instance = Instantiate<GameObject>(m_ObtainFromKey);
                        instance.SetActive(true);
                        m_KeyInstances.Add(instance);
                        instance.transform.SetParent(m_ObtainFromKey.transform.parent);
                        SpriteSwapper ss = instance.GetComponent<SpriteSwapper>();
                        if(ss != null && item != null)
                        {
                            TooltipButton ttb = instance.GetComponentInChildren<TooltipButton>();
                            if(ttb != null)
                            {
                                if(TooltipButton.RequiresCustomKeyTooltip(item.category))
                                {
                                    ttb.SetCustomTooltipForKey(item.ID, item.localizedDisplayName, item.localizedDisplayDescription, item.img);
                                }
                                else
                                {
                                    ttb.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);
                                }
                            }

                            ss.SetSprite(item.img);
                            keysAdded++;
                        }
                    }
                }
                
                // The template itself is hidden after cloning, so only the clones show.
                m_ObtainFromKey.gameObject.SetActive(false);

                rankProgressBar.transform.parent.gameObject.SetActive(false);
                desaturater.SetGreyscaled(false);
                break;
            case HeroState.Hidden:
                this.gameObject.SetActive(false);
                break;
            case HeroState.None:
                this.gameObject.SetActive(true);
                m_NotificationFlag.gameObject.SetActive(false);
                break;
            default:
                this.gameObject.SetActive(true);
                LocUtil.AssignText(m_NotificationText, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_New);
                break;
        }

        if (c.heroState != HeroState.None)
        {
            m_NotificationFlag.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Prefers the owned character, falls back to the static record, and returns an empty string
    /// when neither is bound.
    /// </summary>
    public string GetCharacterAffinity()
    {
        if (m_Character != null)
        {
            return m_Character.affinity;
        }

        if (m_StaticCharacter != null)
        {
            return m_StaticCharacter.affinity;
        }

        return string.Empty;
    }

    /// <summary>
    /// Recomputes the countdown string every frame but writes the Text only when the formatted
    /// string differs from the last one written.
    /// </summary>
    public void Update()
    {
        if (m_StaticCharacter.heroState == HeroState.LimitedTime)
        {
            GSCharacterEvent charEvent = GSCharacterEvent.ByClassId(m_StaticCharacter.classID);

            CharacterEvent evt = GSSchedule.GetSchedulableByItem<CharacterEvent>(charEvent.CharacterID);

            if (evt != null)
            {
                string newTime = TimeStringConverter.SecToString((int)(evt.schedule.end - DBTimeHelper.GetCurrentDBDateTime()).TotalSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
                if(!Core.Str.Equals(newTime, m_CurrentTimerTime))
                {
                    m_LimitedTimeTimer.text = newTime;
                    m_CurrentTimerTime = newTime;
                }
            }
        }
    }
}
