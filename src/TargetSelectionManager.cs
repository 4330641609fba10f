using UnityEngine;
using System.Collections.Generic;

public partial class TargetSelectionManager : MonoBehaviour
{
    /// <summary>
    /// 512 is 1 &lt;&lt; 9, which selects only layer 9.
    /// </summary>
    static readonly int LAYER_MASK = 512;  // WORLD - 9

    static readonly float TAP_DURATION = 0.25f;  // how long the player needs to hold down their mouse button before it's a targeting action
    static readonly float HOLD_DURATION = 0.5f;  // how long it takes to fill the radial indicator and show the detailed character popup

    public static bool s_AcceptInput = true;

    BattleCharacter m_SelectedTarget = null;        // character that has been selected for targeting
    float m_TouchTimer = 0;                         // touch timer in seconds. after a certain duration, we'd call that "holding down the mouse button" rather than "pressing it"
    /// <summary>
    /// Invalid targets are still tracked so that holding on them can open the detail popup; the
    /// hold indicator shows at once for them.
    /// </summary>
    bool m_ValidTarget = false;                     // is m_SelectTarget a valid target. pressing an invalid target is treated as if the player clicked nothing (deselecting the current selection)
    RectTransform m_HoldIndicatorRectTransform;     // RectTransform of the indicator that shows up if you hold down over an item

    public static bool AllowSelection()
    {
        return s_AcceptInput && !PopupManager.Instance().IsPopupActive() && BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION;
    }

    /// <summary>
    /// Picks the character under the pointer. Hits on character colliders are checked first and the closest one wins,
    /// skipping dead characters that are not valid targets.
    /// If none is found and the skill manager holds a targeted character, the input colliders are searched next:
    /// valid targets are preferred, and the targeted character is not picked once another guess exists.
    /// </summary>
    /// <returns></returns>
    BattleCharacter SelectATarget()
    {
        List<RaycastHit> invalidHits = new List<RaycastHit>();
        List<RaycastHit> validHits = new List<RaycastHit>();

        RaycastHit[] hits;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        hits = Physics.RaycastAll(ray, Mathf.Infinity, LAYER_MASK);

        for (int i = 0; i < hits.Length; i++)
        {
            BattleChar target = hits[i].transform.GetComponentInParent<BattleChar>();
            if (target == null)
            {
                Debug.LogError(string.Format("TargetSelectionManager.SelectATarget: Selectable object {0} does not have a BattleChar script on it.", hits[i].transform.name), hits[i].collider);
            }
            else
            {
                // The characterCollider hits are the direct picks. The inputCollider hits are used
                // only as a fallback when a character is targeted in the skill manager.
                if (target.characterCollider.GetInstanceID() == hits[i].collider.GetInstanceID())
                {
                    validHits.Add(hits[i]);
                }
                else if (target.inputCollider.GetInstanceID() == hits[i].collider.GetInstanceID())
                {
                    invalidHits.Add(hits[i]);
                }
                else
                {
                    Debug.LogWarning(string.Format("TargetSelectionManager.SelectATarget: Selectable object {0} has a random collider on it.", hits[i].transform.name), hits[i].collider);
                }
            }
        }

        float bestGuessDistance = 0f;
        BattleCharacter bestGuess = null;

        // resolve conflict by auto-targeting closest target
        for (int i = 0; i < validHits.Count; ++i)
        {
            BattleCharacter character = validHits[i].transform.GetComponentInParent<BattleCharacter>();
            if (character == null)
            {
                Debug.LogError(string.Format("TargetSelectionManager.SelectATarget: Selectable object {0} does not have a BattleCharacter script on it.", validHits[i].transform.name), validHits[i].collider);
                continue;
            }

            // intended action fails with dead guys
            if (!character.isValidTarget && character.character.isDead)
            {
                continue;
            }

            if (bestGuess == null || validHits[i].distance < bestGuessDistance)
            {
                bestGuessDistance = validHits[i].distance;
                bestGuess = character;
            }
        }
        // if we found someone to click on. return him
        if (bestGuess != null)
        {
            return bestGuess;
        }

        // if there's no battlemanager, no skillManager, or no taunter, be done
        if (BattleManager.Instance() == null || BattleManager.Instance().skillManager == null || BattleManager.Instance().skillManager.m_TargetedCharacter == null)
        {
            return bestGuess;
        }

        // else continue to cascade along trajectory
        BattleCharacter taunter = BattleManager.Instance().skillManager.m_TargetedCharacter;
        for (int i = 0; i < invalidHits.Count; ++i)
        {
            BattleCharacter character = invalidHits[i].transform.GetComponentInParent<BattleCharacter>();
            if (character == null)
            {
                Debug.LogError(string.Format("TargetSelectionManager.SelectATarget: Selectable object {0} does not have a BattleCharacter script on it.", invalidHits[i].transform.name), invalidHits[i].collider);
                continue;
            }

            // intended action fails with dead guys
            if (!character.isValidTarget && character.character.isDead)
            {
                continue;
            }

            // once there is a guess, don't switch to the taunter
            if (bestGuess != null && character == taunter)
            {
                continue;
            }

            // don't replace a valid best guess with an invalid target
            if (bestGuess != null && bestGuess.isValidTarget && !character.isValidTarget)
            {
                continue;
            }

            // if this is the first guy, or the someone you can't target this time around is blocking someone you could have since distance is greater, or you are pointed at taunter
            if (bestGuess == null || ((!bestGuess.isValidTarget && character.isValidTarget || bestGuess == taunter) || invalidHits[i].distance < bestGuessDistance))
            {
                bestGuessDistance = invalidHits[i].distance;
                bestGuess = character;
            }
        }

        return bestGuess;
    }

    void EndTouch()
    {
        m_SelectedTarget = null;
        ZoopAnimation.StartZoop(m_HoldIndicator.gameObject, false);
    }

    void Awake()
    {
        m_HoldIndicatorRectTransform = m_HoldIndicator.GetComponent<RectTransform>();

        m_HoldIndicator.gameObject.SetActive(false);
    }

    void Update()
    {
        if (!TargetSelectionManager.AllowSelection())
        {
            return;
        }

        if (Camera.main == null)
        {
            return;
        }

        // mouse/touch down
        if (Input.GetMouseButtonDown(0) && !Core.UI.InterceptInputBehaviour.IgnoreInput(Input.mousePosition))
        {
            m_SelectedTarget = SelectATarget();
            if (m_SelectedTarget != null)
            {
                // When we're taunted, only the taunting character may be targeted, so tell the player
                Skill skillToCast = BattleManager.Instance().characterTurnManager.activeCharacter.selectedSkill;
                if (!m_SelectedTarget.isValidTarget && skillToCast.IsAffectedByTaunt() && !m_SelectedTarget.isHeroTeam && BattleManager.Instance().possibleTargets != null)
                {
                    foreach (BattleCharacter targetChar in BattleManager.Instance().possibleTargets)
                    {
                        if (targetChar.character.HasEffect(EffectType.Taunt))
                        {
                            BattleUIManager.Instance().ShowCombatInfoError(I2.Loc.ScriptLocalization.TXT_SCRIPTS_CombatInfo_MustTargetProtect);
                        }                
                    }
                }
                m_ValidTarget = m_SelectedTarget.isValidTarget;
                m_TouchTimer = 0f;
                // The pointer position is divided by the canvas scale to turn screen pixels into
                // canvas units for the indicator.
                m_HoldIndicatorRectTransform.anchoredPosition = Input.mousePosition / Core.Util.GetCanvasScale(m_HoldIndicatorRectTransform);
            }
        }

        if (m_SelectedTarget != null)
        {
            // mouse/touch up outside
            if (m_HoldIndicatorRectTransform.gameObject.activeSelf)
            {
                if (!Core.Util.ScreenRectForRectTransform(m_HoldIndicatorRectTransform).Contains(Input.mousePosition))
                {
                    EndTouch();
                    return;
                }
            }

            // mouse/touch over target
            if (Input.GetMouseButton(0))
            {
                // Unscaled time keeps tap and hold timing the same while battle time is slowed or
                // paused.
                m_TouchTimer += Time.unscaledDeltaTime;

                // The intro battle never shows the hold indicator or the popup, so there only a
                // tap can act.
                if (m_SelectedTarget != null && !IntroTutorialManager.isIntroBattle)
                {
                    // after a short duration, show the hold indicator
                    if (m_TouchTimer > TAP_DURATION || !m_ValidTarget)
                    {
                        if (!m_HoldIndicator.gameObject.activeSelf)
                        {
                            ZoopAnimation.StartZoop(m_HoldIndicator.gameObject, true);
                        }

                        // The fill runs from TAP_DURATION/HOLD_DURATION = 0.5 when it first
                        // appears up to 1 at the hold limit.
                        m_HoldIndicator.fillAmount = m_TouchTimer / HOLD_DURATION;

                        // after a long duration, show the detailed character popup
                        if (m_TouchTimer > HOLD_DURATION)
                        {
                            BattleUIManager.Instance().bottomPanel.ButtonShowMoreInfo(m_SelectedTarget);
                            EndTouch();
                        }
                    }
                }
            }
            // mouse/touch up on target
            else
            {
                // if duration wasn't long enough, execute the skill using this target
                if (m_TouchTimer < TAP_DURATION && m_ValidTarget)
                {
                    BattleManager.Instance().charClicked(m_SelectedTarget);
                }

                EndTouch();
            }
        }
    }
}
