/*
 * Plays sounds, spawns effects, slows time and shakes the camera for one character at times set
 * per animator state or per scripted action event. Each frame, Update advances one timer that
 * follows the animator's current state, plus one timer per action event added through the static
 * ActionEvent call. UpdateStateTimer then fires every configured entry whose trigger time that
 * timer crossed. Looping sounds and effects remember the state hash that started them and are
 * cleaned up once no active timer carries that hash, when the dead flag is set, or on disable. All
 * handlers share one static time-scale slowdown, and each new trigger replaces it.
 */
using Core;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script that handles playing sounds and effects for an animation
/// </summary>
public partial class ActionStateHandler : MonoBehaviour
{
    /// <summary>
    /// Call when starting a new action
    /// </summary>
    public static void StartingAction(GameObject character, List<GameObject> targets)
    {
        if (character == null) { return; }
        ActionStateHandler handler = character.gameObject.GetComponent<ActionStateHandler>();
        if (handler == null) { return; }
        // Clears the timers left from the previous action so its events stop firing and its
        // looping entries lose their matching timer. The targets are set only after this clear.
        EndingAction(character);
        handler.m_ActionTargets = targets;
    }

    /// <summary>
    /// Call when ending an action
    /// </summary>
    public static void EndingAction(GameObject character)
    {
        if (character == null) { return; }
        ActionStateHandler handler = character.gameObject.GetComponent<ActionStateHandler>();
        if (handler == null) { return; }
        // Only the event timers are cleared; m_ActionTargets keeps the last action's list until
        // the next StartingAction.
        handler.m_ActionEventTimers.Clear();
    }

    /// <summary>
    /// Call when an event should trigger. As of now the target can be null in which case the character is assumed to be the target
    /// </summary>
    public static void ActionEvent(GameObject character, GameObject target, string actionName, ActionEvents actionEvent)
    {
        if (character == null) { return; }
        ActionStateHandler handler = character.gameObject.GetComponent<ActionStateHandler>();
        if (handler == null) { return; }

        // The timer's hash comes from "actionName_actionEvent", so UpdateStateTimer finds data
        // only for an m_StateName written in that same form, for example "Slash_Hit".
        StateEventTimer timer = new StateEventTimer(actionName + "_" + actionEvent);
        // A null target makes TriggerEffect spawn on every entry of m_ActionTargets instead of on
        // a single object.
        timer.m_EventTarget = target;
        handler.m_ActionEventTimers.Add(timer);
    }

    /// <summary>
    /// Retrieves all currently active timers
    /// </summary>
    public List<StateEventTimer> GetActiveTimers()
    {
        // Builds a fresh list from the event timers plus the animator timer. The Kill checks use
        // it to see whether the hash that started a looping entry is still live.
        List<StateEventTimer> timers = new List<StateEventTimer>(m_ActionEventTimers);
        timers.Add(m_AnimatorStateTimer);
        return timers;
    }

    /// <summary>
    /// Sets the animator this checks for its events
    /// </summary>
    public void SetAnimator(Animator animator)
    {
        m_Animator = animator;
    }

    private void Start()
    {
        BattleChar battleChar = GetComponent<BattleChar>();
        if (battleChar == null) { return; }

        // An assigned m_ForceUseAnimator takes priority over the BattleChar's animator. If either
        // lookup fails, m_AnimatorStateTimer stays null and Update returns at once.
        m_Animator = m_ForceUseAnimator ? m_ForceUseAnimator : battleChar.GetAnimator();
        if (m_Animator == null) { return; }

        m_AnimatorStateTimer = new StateEventTimer(m_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash, m_Animator.GetCurrentAnimatorStateInfo(0).length);
    }

    private void OnDisable()
    {
        // Disabling stops every looping effect and sound this handler owns, so none keeps running
        // while the character is inactive.
        foreach (LoopingEffect loopingEffect in m_LoopingEffects)
        {
            loopingEffect.CleanUp();
        }
        m_LoopingEffects.Clear();

        foreach (LoopingSound loopingSound in m_LoopingSounds)
        {
            loopingSound.CleanUp();
        }
        m_LoopingSounds.Clear();
    }

    private void Update()
    {
        if (m_Animator == null || m_AnimatorStateTimer == null || !m_Animator.gameObject.activeInHierarchy) { return; }

        // Restart the animator timer when the animator has changed state
        if (m_AnimatorStateTimer.m_NameHash != m_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash)
        {
            // A fresh timer starts at minus epsilon, so entries with trigger time 0 fire on the
            // new state's first update. Its animation length is taken from the new state.
            m_AnimatorStateTimer = new StateEventTimer(m_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash, m_Animator.GetCurrentAnimatorStateInfo(0).length);
        }

        // The animator timer gets the index one past the last event timer, so sequential variants
        // for it count every event timer with the same hash.
        UpdateStateTimer(m_AnimatorStateTimer, m_ActionEventTimers.Count);
        for (int i = 0; i < m_ActionEventTimers.Count; i++)
        {
            UpdateStateTimer(m_ActionEventTimers[i], i);
        }

        for (int i = 0; i < m_LoopingSounds.Count; i++)
        {
            // The index is decremented after RemoveAt so the element shifted into slot i is
            // checked too. Everything is removed once the dead animator flag is set.
            if (m_LoopingSounds[i].Kill(GetActiveTimers()) || m_Animator.GetBool(BattleChar.ANIMATOR_BOOL_DEAD))
            {
                m_LoopingSounds[i].CleanUp();
                m_LoopingSounds.RemoveAt(i);
                i--;
            }
        }

        for (int i = 0; i < m_LoopingEffects.Count; i++)
        {
            if (m_LoopingEffects[i].Kill(GetActiveTimers()) || m_Animator.GetBool(BattleChar.ANIMATOR_BOOL_DEAD))
            {
                m_LoopingEffects[i].CleanUp();
                m_LoopingEffects.RemoveAt(i);
                i--;
            }
        }

        // s_TimeScale is static. The first handler whose Update sees the slowdown past its
        // duration ends it and clears it for all handlers.
        if (s_TimeScale != null && s_TimeScale.Update())
        {
            s_TimeScale.CleanUp();
            s_TimeScale = null;
        }
    }

    private void LateUpdate()
    {
        if (s_TimeScale != null)
        {
            // Every handler calls this. The m_UpdatedThisFrame flag in TimeScale makes the timer
            // advance only once per frame.
            s_TimeScale.LateUpdate();
        }
    }

    /// <summary>
    /// Advances the timer and triggers every event whose trigger time was passed this frame
    /// </summary>
    private void UpdateStateTimer(StateEventTimer timer, int timerIndex)
    {
        // Frame time counts seconds since the timer was created. Animation time is the animator's
        // progress in seconds, and sounds can use either clock.
        float lastFrameTime = timer.m_Time;
        float thisFrameTime = timer.m_Time + Time.deltaTime;
        timer.m_Time = thisFrameTime;

        float lastAnimationTime = timer.m_AnimationTime;
        float thisAnimationTime = m_Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        if (m_Animator.GetCurrentAnimatorStateInfo(0).loop)
        {
            // For looping states, normalizedTime keeps counting past 1 on each cycle. Taking the
            // remainder keeps only the current cycle: 2.3 becomes 0.3, and with a 2 s length gives
            // 0.6 s. Non-looping states keep their raw value.
            thisAnimationTime %= 1.0f;
        }
        thisAnimationTime *= timer.m_AnimationLength;
        timer.m_AnimationTime = thisAnimationTime;

        if (m_ActionData == null) { return; }

        // Event timers also read the animator's current state info here, but sounds fall back to
        // frame time for them whenever their m_AnimationLength is not positive.
        ActionData.StateData stateData = System.Array.Find(m_ActionData.m_ActionStateData, x => timer.m_NameHash == Animator.StringToHash(x.m_StateName));
        if (stateData == null) { return; }

        foreach (ActionData.SoundData soundData in stateData.m_ActionSoundData)
        {
            // Only sounds can follow animator time. Effects, time scale and camera shake always
            // use the frame clock.
            if (soundData.m_UseAnimatorTime && timer.m_AnimationLength > 0.0f)
            {
                if (CheckTriggerTime(soundData.m_TriggerTime, lastAnimationTime, thisAnimationTime))
                {
                    TriggerSound(soundData, timer);
                }
            }
            else if (CheckTriggerTime(soundData.m_TriggerTime, lastFrameTime, thisFrameTime))
            {
                TriggerSound(soundData, timer);
            }
        }

        foreach (ActionData.EffectData effectData in stateData.m_ActionEffectData)
        {
            if (CheckTriggerTime(effectData.m_TriggerTime, lastFrameTime, thisFrameTime))
            {
                TriggerEffect(effectData, timer, timerIndex);
            }
        }

        foreach (ActionData.TimeScaleData timeScaleData in stateData.m_ActionTimeScaleData)
        {
            if (CheckTriggerTime(timeScaleData.m_TriggerTime, lastFrameTime, thisFrameTime))
            {
                TriggerTimeScale(timeScaleData);
            }
        }

        foreach (ActionData.CameraShakeData cameraShakeData in stateData.m_ActionCameraShakeData)
        {
            if (CheckTriggerTime(cameraShakeData.m_TriggerTime, lastFrameTime, thisFrameTime))
            {
                TriggerCameraShake(cameraShakeData);
            }
        }
    }

    /// <summary>
    /// Returns true if the trigger time was passed between last frame and this frame, also when the time has wrapped around
    /// </summary>
    private bool CheckTriggerTime(float triggerTime, float lastFrameTime, float thisFrameTime)
    {
        // Example: a trigger at 0.5 fires when time moves from 0.4 to 0.6. After a loop wrap from
        // 0.9 to 0.1, the second clause fires a trigger at 0.05. A trigger at 0 fires on a timer's
        // first update because the timer starts at minus epsilon.
        return (lastFrameTime < triggerTime && thisFrameTime >= triggerTime) || (lastFrameTime > thisFrameTime && thisFrameTime >= triggerTime);
    }

    private void TriggerSound(ActionData.SoundData soundData, StateEventTimer timer)
    {
        if (!m_IsSoundEnabled) { return; }
        // A probability of 0.25 plays the sound only when Random.value is at most 0.25. A value of
        // 1 or more always plays.
        if (soundData.m_Probability < 1.0f && UnityEngine.Random.value > soundData.m_Probability) { return; }

        if (soundData.m_Loop)
        {
            PlaySoundResult playSoundResult = AudioManager.Instance.PlaySound(soundData.m_AudioEvent, soundData.m_LoopFadeInTime, soundData.m_AppendGroundType);
            // The looping sound stores the firing timer's hash, and Update stops it once that hash
            // is no longer among the active timers.
            m_LoopingSounds.Add(new LoopingSound(playSoundResult, timer.m_NameHash, soundData.m_LoopFadeOutTime));
        }
        else
        {
            AudioManager.Instance.PlaySoundAndForget(soundData.m_AudioEvent, soundData.m_AppendGroundType);
        }
    }

    private void TriggerEffect(ActionData.EffectData effectData, StateEventTimer timer, int timerIndex)
    {
        if (effectData.m_SpawnOnTarget)
        {
            if (timer.m_EventTarget == null)
            {
                // With no event target, the effect is spawned once per listed target; null entries
                // are logged and skipped.
                foreach (GameObject target in m_ActionTargets)
                {
                    if (target == null)
                    {
                        Debug.LogError("ActionStateHandler.TriggerEffect: Null element in action targets list.");
                        continue;
                    }
                    CreateEffect(effectData, target.transform, timer, timerIndex);
                }
            }
            else
            {
                CreateEffect(effectData, timer.m_EventTarget.transform, timer, timerIndex);
            }
        }
        else
        {
            // Effects not spawned on a target use this handler's own transform as the root.
            CreateEffect(effectData, transform, timer, timerIndex);
        }
    }

    private void TriggerTimeScale(ActionData.TimeScaleData timeScaleData)
    {
        if (s_TimeScale != null)
        {
            // Only one slowdown exists at a time: the previous time event is ended before the new
            // one is registered.
            s_TimeScale.CleanUp();
            s_TimeScale = null;
        }
        s_TimeScale = new TimeScale(timeScaleData.m_Duration, timeScaleData.m_TimeScale, timeScaleData.m_FadeCurve);
    }

    private void TriggerCameraShake(ActionData.CameraShakeData cameraShakeData)
    {
        CameraMovementController.Instance().StartShake(cameraShakeData.m_Strength, cameraShakeData.m_Duration, 0.0f);
    }

    private void CreateEffect(ActionData.EffectData effectData, Transform rootTransform, StateEventTimer timer, int timerIndex)
    {
        Transform spawnTransform = rootTransform;
        // An empty locator name spawns at the root itself. A locator that is not found gives null,
        // and then nothing spawns.
        if (effectData.m_SpawnLocatorName.Length > 0)
        {
            spawnTransform = Util.FindInTransformChildren(rootTransform, effectData.m_SpawnLocatorName);
        }
        if (spawnTransform == null) { return; }

        int variantIndex = UnityEngine.Random.Range(0, effectData.m_EffectVariantPrefabs.Length);
        if (effectData.m_SequentialVariants)
        {
            // Pick the variant by counting earlier timers of the same event
            variantIndex = 0;
            // Example: three event timers with the same hash at indexes 0, 1 and 2 get variants 0,
            // 1 and 2. With two prefabs, the modulo turns these into 0, 1 and 0.
            for (int i = 0; i < timerIndex; i++)
            {
                if (m_ActionEventTimers[i].m_NameHash == timer.m_NameHash)
                {
                    variantIndex++;
                }
            }
            variantIndex %= effectData.m_EffectVariantPrefabs.Length;
        }

        GameObject prefab = effectData.m_EffectVariantPrefabs[variantIndex];
        if (prefab == null) { return; }

        // The pose is copied before any parenting, so the effect appears at the locator even when
        // it is not attached.
        GameObject effect = Instantiate(prefab);
        effect.transform.position = spawnTransform.position;
        effect.transform.rotation = spawnTransform.rotation;
        SetupCharacterCamera(effect);

        if (effectData.m_SpawnAsChild)
        {
            effect.transform.SetParent(spawnTransform);
        }

        if (effectData.m_Loop)
        {
            // Looping effects are not given a lifetime. LoopingEffect.CleanUp destroys them once
            // their hash stops being active.
            m_LoopingEffects.Add(new LoopingEffect(effect, timer.m_NameHash, effectData.m_CustomCleanUpDelay));
        }
        else
        {
            Destroy(effect, effectData.m_LifeTime);
        }
    }

    /// <summary>
    /// Makes camera facing components of the effect use the character camera
    /// </summary>
    public void SetupCharacterCamera(GameObject effect)
    {
        // The BattleChar is looked up from the animator, not from this object, so it follows
        // SetAnimator or m_ForceUseAnimator.
        BattleChar battleChar = m_Animator.GetComponentInParent<BattleChar>();
        if (battleChar == null || battleChar.characterCamera == null) { return; }

        foreach (AlwaysFaceCamera alwaysFaceCamera in effect.GetComponentsInChildren<AlwaysFaceCamera>())
        {
            alwaysFaceCamera.m_Camera = battleChar.characterCamera;
        }
        foreach (AlwaysMatchCameraRotation alwaysMatchCameraRotation in effect.GetComponentsInChildren<AlwaysMatchCameraRotation>())
        {
            alwaysMatchCameraRotation.m_Camera = battleChar.characterCamera;
        }
        foreach (Billboard billboard in effect.GetComponentsInChildren<Billboard>())
        {
            billboard.m_Camera = battleChar.characterCamera;
        }
    }

    public void SetSoundsEnabled(bool enabled)
    {
        m_IsSoundEnabled = enabled;
        // Disabling sound stops and drops all current looping sounds right away, and TriggerSound
        // then returns early for new ones.
        if (!enabled)
        {
            while (m_LoopingSounds.Count > 0)
            {
                m_LoopingSounds[0].CleanUp();
                m_LoopingSounds.RemoveAt(0);
            }
        }
    }

    public partial class StateEventTimer
    {
        /// <summary>
        /// Constructor used by scripted events that has no time dependent data
        /// </summary>
        public StateEventTimer(string eventName)
        {
            m_Name = "";
            m_Time = -Util.EPSILON;
            m_AnimationTime = -Util.EPSILON;

            m_Name = eventName;
            m_NameHash = Animator.StringToHash(eventName);
        }

        /// <summary>
        /// Constructor used by animation states that has a time dependent state
        /// </summary>
        public StateEventTimer(int stateNameHash, float animationLength)
        {
            m_Name = "";
            m_Time = -Util.EPSILON;
            m_AnimationTime = -Util.EPSILON;

            m_Name = "null";
            m_NameHash = stateNameHash;
            m_AnimationLength = animationLength;
        }
    }

    private partial class LoopingSound
    {
        public LoopingSound(PlaySoundResult playSoundResult, int stateNameHash, float fadeOutTime)
        {
            m_StateNameHash = stateNameHash;
            m_PlaySoundResult = playSoundResult;
            m_FadeOutTime = fadeOutTime;
        }

        /// <summary>
        /// Returns true if the sound should be stopped
        /// </summary>
        public bool Kill(List<StateEventTimer> activeStates)
        {
            // Matching is by hash only, so any active timer with the same hash keeps the sound
            // alive, whether it came from the animator or from an event.
            bool isActive = activeStates.Exists(x => x.m_NameHash == m_StateNameHash);

            return !isActive;
        }

        public void CleanUp()
        {
            if (m_PlaySoundResult != null)
            {
                AudioManager.Instance.StopSound(m_PlaySoundResult, m_FadeOutTime);
            }
        }
    }

    private partial class LoopingEffect
    {
        public LoopingEffect(GameObject effect, int stateNameHash, float customCleanUpDelay)
        {
            m_Effect = effect;
            m_StateNameHash = stateNameHash;
            m_CustomCleanUpDelay = customCleanUpDelay;
        }

        /// <summary>
        /// Returns true if the effect should be killed
        /// </summary>
        public bool Kill(List<StateEventTimer> activeStates)
        {
            bool isActive = activeStates.Exists(x => x.m_NameHash == m_StateNameHash);

            return !isActive;
        }

        public void CleanUp()
        {
            if (m_Effect == null)
            {
                return;
            }

            // Any delay of 0 or more counts as a custom delay. A negative delay lets the particles
            // fade instead.
            if (m_CustomCleanUpDelay > -Util.EPSILON)
            {
                Destroy(m_Effect, m_CustomCleanUpDelay);
            }
            else
            {
                // Emission stops, and the object is destroyed after the longest start lifetime, so
                // particles already alive can finish. For example, systems with 1.5 s and 3 s
                // lifetimes give a 3 s delay.
                float maxLifeTime = 0.0f;
                ParticleSystem[] particleSystems = m_Effect.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem ps in particleSystems)
                {
                    ps.Stop();
                    maxLifeTime = Mathf.Max(maxLifeTime, ps.startLifetime);
                }

                Destroy(m_Effect, maxLifeTime);
            }
        }
    }

    private partial class TimeScale
    {
        public TimeScale(float duration, float timeScale, AnimationCurve fadeCurve)
        {
            m_Duration = duration;
            m_TimeScale = timeScale;
            m_FadeCurve = fadeCurve;

            // Blends from normal speed toward the target by the clamped curve value. Example: a
            // target of 0.2 with a curve value of 0.5 gives 0.6.
            float dtTimeScale = Mathf.Lerp(1.0f, m_TimeScale, Mathf.Clamp01(m_FadeCurve.Evaluate(m_Timer / m_Duration)));
            m_TimeEventHandle = TimeScaleManager.StartTimeEvent(dtTimeScale, false);
        }

        /// <summary>
        /// Returns true if the time scale is done
        /// </summary>
        public bool Update()
        {
            // Clearing the flag during Update lets exactly one handler's LateUpdate advance the
            // timer after all Updates have run.
            m_UpdatedThisFrame = false;

            // Reports completion only once the elapsed time exceeds the duration. The owning
            // handler then ends the time event.
            return m_Timer > m_Duration;
        }

        public void LateUpdate()
        {
            // Only update if timer has yet been updated this frame
            if(m_UpdatedThisFrame) { return; }
            m_UpdatedThisFrame = true;

            m_Timer += Time.deltaTime;
            float dtTimeScale = Mathf.Lerp(1.0f, m_TimeScale, Mathf.Clamp01(m_FadeCurve.Evaluate(m_Timer / m_Duration)));
            // The scale is kept at 0.05 or above, so time never stops completely while the
            // slowdown runs.
            dtTimeScale = Mathf.Max(dtTimeScale, 0.05f);
            TimeScaleManager.UpdateTimeEvent(m_TimeEventHandle, dtTimeScale, false);
        }

        public void CleanUp()
        {
            TimeScaleManager.EndTimeEvent(m_TimeEventHandle);
        }
    }
}
