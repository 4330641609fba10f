/*
 * Fills and plays a battle banner. Each Show method writes its texts, resizes the area and wave
 * labels to fit them, places the labels mirrored around their anchor and then plays the shared
 * sequence. Awake deactivates the panel. FightSoundEvent plays the fight sound when an
 * AudioManager exists.
 */
using I2.Loc;
using UnityEngine;

public partial class WaveIndicatorPanelBehaviour : MonoBehaviour
{
    public void Awake()
    {
        gameObject.SetActive(false);
    }

    public void ShowRoundMessage(string areaName, string levelName, int roundNumber, int roundLimit)
    {
        waveText.text = areaName;
        // The final round gets its own text; otherwise the count includes the current round, so
        // round 2 of 5 shows 4 rounds left.
        if( roundNumber == roundLimit )
        {
            LocUtil.LocalizeAndAssignText( areaText, "TXT_SCRIPTS_BattleUI_FinalRound" );
        }
        else
        {
            LocUtil.LocalizeAndAssignText( areaText, "TXT_SCRIPTS_BattleUI_RoundsLeft", (roundLimit + 1) - roundNumber );
        }

        area.SetSizeFromText();
        RectTransform rt = area.GetComponent<RectTransform>();
        // x becomes minus half the label's width, and the wave label below gets plus half its own
        // width; a 200-wide label lands at -100.
        rt.anchoredPosition = new Vector2(-rt.rect.width / 2, rt.anchoredPosition.y);

        wave.SetSizeFromText();
        RectTransform rt2 = wave.GetComponent<RectTransform>();
        rt2.anchoredPosition = new Vector2(rt2.rect.width / 2, rt2.anchoredPosition.y);

        sequence.Play();
    }

    public void ShowWaveMessage(string areaName, string levelName, int waveNumber, int maxWaves)
    {
        areaText.text = areaName;
        if( BattleInitData.isDraftDungeon )
        {
            // The battle index is zero-based, so one is added for display.
            int curBattleNumber = Singleton<DraftDungeonManager>.Instance.GetBattleIndex() + 1;
            LocUtil.AssignText( waveText, string.Format(I2.Loc.ScriptLocalization.TXT_SCRIPTS_DraftDungeon_BattleNumber, GameUtil.FormatNumber( curBattleNumber )) );
        }
        else
        {
            // The plain wave text gets the wave number and the wave total.
            LocUtil.LocalizeAndAssignText( waveText, "TXT_SCRIPTS_BattleUI_Wave", waveNumber, maxWaves );
        }
        
        area.SetSizeFromText();
        RectTransform rt = area.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(-rt.rect.width / 2, rt.anchoredPosition.y);

        wave.SetSizeFromText();
        RectTransform rt2 = wave.GetComponent<RectTransform>();
        rt2.anchoredPosition = new Vector2(rt2.rect.width / 2, rt2.anchoredPosition.y);

        sequence.Play();
    }

    public void ShowEventBanner(string eventID)
    {
        GSInvasionEvent evt = GSStaticData<GSInvasionEvent>.ByID(eventID);
        // An unknown event ID leaves the texts untouched, but the layout is still redone and the
        // sequence still plays.
        if( evt != null )
        {
            LocUtil.LocalizeAndAssignText( eventText, evt.waveStartTitle );
            if( waveIcon != null )
            {
                // The icon container is shown only when the event has an image and is hidden
                // otherwise.
                if( !string.IsNullOrEmpty(evt.waveStartImage) )
                {
                    waveIcon.SetSprite( evt.waveStartImage );
                    if( waveIconContainer != null )
                    {
                        waveIconContainer.SetActive(true);
                    }
                }
                else if( waveIconContainer != null )
                {
                    waveIconContainer.SetActive(false);
                }
            }
        }

        // Only the area label is resized and placed for an event banner.
        area.SetSizeFromText();
        RectTransform rt = area.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2( -rt.rect.width / 2, rt.anchoredPosition.y );

        sequence.Play();
    }
    
    //sound events are called on the panel
    public void FightSoundEvent()
    {
        // The sound is skipped when no AudioManager instance exists.
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySoundAndForget("ui_badge_fight");
        }
    }
}
