/*
 * Plays a character's intro pose, optional cutscene and timed addons, then restores the character.
 * Setup caches the BattleChar, its animator transform and the globalmove01 child, saves their pose
 * and scales, and parks the animator away. After StartIntro, Update waits two frames and then
 * applies the intro pose. Once any cutscene is done and the exit delay has run out, it waits one
 * more frame, restores the saved pose and triggers the exit animation. Addons spawn at delays
 * counted from entry or exit, and the object destroys itself m_DurationAfterExit seconds after
 * exit.
 */
using UnityEngine;
using Core;

public partial class IntroController : MonoBehaviour
{
    [System.Serializable]
    public partial class ActionSingleAddon
    {
        /// <summary>
        /// Zero offsets place an addon exactly at the animator's position and rotation.
        /// </summary>
        public ActionSingleAddon()
        {
            m_Position = Vector3.zero;
            m_Rotation = Vector3.zero;
        }
    }

    public void Setup(GameObject character)
    {
        character.SetActive(value: true);
        m_BattleChar = character.GetComponent<BattleChar>();
        m_AnimatorTransform = m_BattleChar.GetAnimator().transform;
        m_GlobalMove = Util.FindChildIgnoreCase(m_AnimatorTransform, "globalmove01");
        // Disabling the component stops Update, so the intro never plays without the child.
        if (m_GlobalMove == null)
        {
            Debug.LogError($"IntroController.Setup: Could not find globalmove01 transform on {m_AnimatorTransform.name}.", base.gameObject);
            base.enabled = false;
            return;
        }
        m_PreviousOrientation = new SimpleTransform(m_AnimatorTransform);
        m_PreviousScale = m_AnimatorTransform.localScale;
        m_PreviousGlobalMoveScale = m_GlobalMove.localScale;
        // The character stays at (100,100,100) until EnteredIntro moves it to the intro position.
        m_AnimatorTransform.position = Vector3.one * 100f;
    }

    public void StartIntro()
    {
        m_StartedIntro = true;
        m_BattleChar.TriggerAnimatorIntro();
    }

    private void EnteredIntro()
    {
        m_EnteredIntro = true;
        m_AnimatorTransform.position = m_IntroPosition;
        m_AnimatorTransform.rotation = Quaternion.Euler(m_IntroRotation);
        // An unmirrored intro resets scale to one; otherwise scale is kept and the character is
        // turned 180 degrees about Y.
        if (m_UnMirroredIntro)
        {
            m_AnimatorTransform.localScale = Vector3.one;
        }
        else
        {
            m_AnimatorTransform.rotation *= Quaternion.Euler(0f, 180f, 0f);
        }
        m_GlobalMove.transform.localScale = m_IntroGlobalMoveScale;
        if (m_CutScenePrefab != null)
        {
            m_ActiveCutscene = Object.Instantiate(m_CutScenePrefab);
            m_ActiveCutscene.fadeCharactersOut = false;
            m_ActiveCutscene.charTransform = m_AnimatorTransform;
            m_ActiveCutscene.startCutScene();
        }
    }

    private void Update()
    {
        if (!m_StartedIntro)
        {
            return;
        }
        if (!m_EnteredIntro)
        {
            // EnteredIntro runs on the third Update after StartIntro, after two frames are
            // counted.
            if (m_EnterFramesBurned < 2)
            {
                m_EnterFramesBurned++;
            }
            else
            {
                EnteredIntro();
            }
            return;
        }
        // m_Timer starts on the frame after entry, so OnEnter delays are measured from there.
        m_Timer += Time.deltaTime;
        // Because of short-circuiting, m_ExitDelay only counts down once there is no cutscene or
        // it is done; with 0.5s left it must reach zero before the one-frame wait begins.
        if (!m_ExitedIntro && ((m_ActiveCutscene == null || m_ActiveCutscene.isDone) && (m_ExitDelay -= Time.deltaTime) <= 0f))
        {
            if (m_ExitFramesBurned < 1)
            {
                m_ExitFramesBurned++;
            }
            else
            {
                // Restores the orientation and scales saved in Setup before the exit animation
                // starts.
                m_PreviousOrientation.SetTransform(m_AnimatorTransform);
                m_AnimatorTransform.localScale = m_PreviousScale;
                m_GlobalMove.localScale = m_PreviousGlobalMoveScale;
                m_BattleChar.TriggerAnimatorExitIntro();
                m_TimeOfExit = m_Timer;
                m_ExitedIntro = true;
            }
        }
        foreach (ActionSingleAddon addon in m_Addons)
        {
            float elapsed = 0f;
            switch (addon.m_Timing)
            {
            case ActionSingleAddon.Timing.OnEnter:
                elapsed = m_Timer;
                break;
            case ActionSingleAddon.Timing.OnExit:
                if (!m_ExitedIntro)
                {
                    continue;
                }
                elapsed = m_Timer - m_TimeOfExit;
                break;
            }
            // m_Started keeps each addon to a single spawn; its offset is rotated by the
            // animator's rotation before being added.
            if (!addon.m_Started && !(elapsed < addon.m_Delay))
            {
                ActionBasicAddon actionBasicAddon = Object.Instantiate(addon.m_AddonPrefab);
                actionBasicAddon.transform.position = m_AnimatorTransform.position + m_AnimatorTransform.rotation * addon.m_Position;
                actionBasicAddon.transform.rotation = m_AnimatorTransform.rotation * Quaternion.Euler(addon.m_Rotation);
                addon.m_Started = true;
            }
        }
        if (m_ExitedIntro && m_Timer - m_TimeOfExit >= m_DurationAfterExit)
        {
            Object.Destroy(base.gameObject);
        }
    }
}
