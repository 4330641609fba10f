/*
 * Fires sounds, spawned effects, time-scale events and camera shakes at authored times inside a
 * battle character's animator states and named action events. The static StartingAction,
 * ActionEvent and EndingAction calls find the handler on a character and fill its target list and
 * its list of event timers, while Start builds one timer for the animator's current state. Each
 * Update advances that timer and every event timer. UpdatedStateTimer then matches each timer's
 * name hash to a state entry in m_ActionData and fires any entry whose trigger time was crossed
 * since the previous frame. Looping sounds and effects stay alive until no active timer shares
 * their state hash or the animator's dead flag is set, and the s_TimeScale slot holds one
 * time-scale event that advances in LateUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using DarkTonic.MasterAudio;

public partial class ActionStateHandler : MonoBehaviour
{
    public partial struct StateEventTimer
    {
        // Constructor for action event timer.
        public StateEventTimer( string eventName )
        {
            // Both time pairs start just below zero so that an entry with trigger time 0 is
            // crossed on the first UpdateTime: last frame's -EPSILON is below 0 and this frame's
            // value is at least 0.
            Active = true;
            m_Name = eventName;
            m_NameHash = Animator.StringToHash( eventName );
            m_LastFrameTime = -Util.EPSILON;
            m_ThisFrameTime = -Util.EPSILON;

            m_ThisFrameAnimationTime = -Util.EPSILON;
            m_LastFrameAnimationTime = -Util.EPSILON;

            // A clip length of 0 keeps this event timer's animation-time pair at 0 on every
            // update, and UpdatedStateTimer then falls back to elapsed seconds for sounds.
            m_AnimationLength = 0.0f;

            m_EventTarget = null;
        }

        // Constructor for animator state timer.
        public StateEventTimer( int stateNameHash, float animationLength )
        {
            Active = true;
            // UpdatedStateTimer, Kill and CreateEffect compare only m_NameHash, so this name has
            // no effect on which state data the timer matches.
            m_Name = "null";
            m_NameHash = stateNameHash;
            m_LastFrameTime = -Util.EPSILON;
            m_ThisFrameTime = -Util.EPSILON;

            m_ThisFrameAnimationTime = -Util.EPSILON;
            m_LastFrameAnimationTime = -Util.EPSILON;

            m_AnimationLength = animationLength;

            m_EventTarget = null;
        }

        /// <summary>
        /// A default-constructed timer has Active false; only the two constructors set it true.
        /// </summary>
        public bool Active { get; private set; }

        /// <summary>
        /// Advances two clocks per frame: seconds elapsed since the timer was made, and the
        /// position within the animator's layer-0 clip in seconds. Each clock keeps the previous
        /// frame's value for the crossing checks.
        /// </summary>
        public void UpdateTime( Animator animator )
        {
            m_LastFrameTime = m_ThisFrameTime;
            m_ThisFrameTime += Time.deltaTime;

            m_LastFrameAnimationTime = m_ThisFrameAnimationTime;
            m_ThisFrameAnimationTime = animator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime;
            // normalizedTime counts whole plays plus a fraction. For a looping state the modulo
            // keeps only the fraction, so 2.25 on a 0.8 s clip becomes 0.25 × 0.8 = 0.2 s, while a
            // non-looping state past its end keeps growing, e.g. 1.5 × 0.8 = 1.2 s.
            if( animator.GetCurrentAnimatorStateInfo( 0 ).loop )
            {
                m_ThisFrameAnimationTime %= 1.0f;
            }
            m_ThisFrameAnimationTime *= m_AnimationLength;
        }
    }

    /// <summary>
    /// Does nothing when the character is null or has no handler. It clears the handler's event
    /// timers through EndingAction before storing the targets, so timers from an earlier action
    /// cannot fire into a new one; the stored list is what TriggerEffect spawns on when a timer has
    /// no target of its own.
    /// </summary>
    public static void StartingAction(GameObject character, List<GameObject> targets)
    {
        if( character == null )
        {
            return;
        }

        ActionStateHandler stateHandler = character.gameObject.GetComponent<ActionStateHandler>();
        if( stateHandler == null )
        {
            return;
        }

        // Clear out action state timers.
        EndingAction(character);

        // Set up targets. This has to be here because it is before Start() from the animator.
        stateHandler.m_ActionTargets = targets;
    }

    /// <summary>
    /// Only the event timer list is cleared; the animator state timer, the target list and the
    /// looping entries stay. Looping entries tied to the removed timers are dropped by Update once
    /// no remaining timer matches their hash.
    /// </summary>
    public static void EndingAction( GameObject character )
    {
        if( character == null )
        {
            return;
        }

        ActionStateHandler stateHandler = character.gameObject.GetComponent<ActionStateHandler>();
        if( stateHandler == null )
        {
            return;
        }

        // Clear out action state timers.
        stateHandler.m_ActionEventTimers.Clear();
    }

    /// <summary>
    /// Adds a timer whose hash comes from actionName, an underscore and the enum member's name,
    /// passed through Animator.StringToHash so it is looked up in m_ActionData the same way as an
    /// animator state. Each call adds a new entry, even for a name already present, and
    /// CreateEffect counts these entries for sequential variants.
    /// </summary>
    public static void ActionEvent(GameObject character, GameObject target, string actionName, ActionEvents actionEvent)
    {
        if( character == null )
        {
            return;
        }

        ActionStateHandler stateHandler = character.gameObject.GetComponent<ActionStateHandler>();
        if( stateHandler == null )
        {
            return;
        }

        // Create action state timer.
        StateEventTimer eventTimer = new StateEventTimer( actionName + "_" + actionEvent.ToString() );
        // A null target makes TriggerEffect spawn target effects on every stored action target
        // instead.
        eventTimer.m_EventTarget = target;

        // Add to list.
        stateHandler.m_ActionEventTimers.Add( eventTimer );
    }

    /// <summary>
    /// Returns a fresh copy of the event timers with the animator state timer appended last; the
    /// looping Kill checks use it to see whether their state is still running.
    /// </summary>
    public List<StateEventTimer> GetActiveTimers()
    {
        List<StateEventTimer> timers = new List<StateEventTimer>( m_ActionEventTimers );

        // Add animator state timer.
        timers.Add( m_AnimatorStateTimer );

        return timers;
    }

	// Use this for initialization
	void Start ()
    {
        // Without a BattleChar no animator or state timer is set up here.
        BattleChar battleChar = GetComponent<BattleChar>();
        if( battleChar == null )
        {
            return;
        }

        // m_ForceUseAnimator, when assigned, takes precedence over the BattleChar's animator.
        m_Animator = ( m_ForceUseAnimator ) ? m_ForceUseAnimator : GetComponent<BattleChar>().GetAnimator();
        if( m_Animator == null )
        {
            return;
        }

        // Create an animator state timer for this character.
        m_AnimatorStateTimer = new StateEventTimer( m_Animator.GetCurrentAnimatorStateInfo( 0 ).shortNameHash, m_Animator.GetCurrentAnimatorStateInfo( 0 ).length );
	}

    /// <summary>
    /// Stops every looping effect and sound when the component is disabled and empties both lists,
    /// so none keeps running under this handler.
    /// </summary>
    private void OnDisable()
    {
        //Clean up all looping effects
        for( int i = 0; i < m_LoopingEffects.Count; ++i )
        {
            m_LoopingEffects[i].CleanUp();
        }
        m_LoopingEffects.Clear();

        //Clean uo all looping sounds
        for( int i = 0; i < m_LoopingSounds.Count; ++i )
        {
            m_LoopingSounds[i].CleanUp();
        }
        m_LoopingSounds.Clear();
    }

    // Update is called once per frame
    void Update ()
    {
        if( m_Animator == null )
        {
            return;
        }

        // The state timer keeps its default, inactive value until Start builds it. If Start
        // returned early, Update stays idle even after SetAnimator assigns an animator, and an
        // inactive animator object pauses every timer.
        if( !m_AnimatorStateTimer.Active || !m_Animator.gameObject.activeInHierarchy )
        {
            return;
        }

        // Check if this this the same state at the same time.
        int currentNameHash = m_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        // When the layer-0 state changes, the timer is rebuilt, so both clocks restart just below
        // zero and triggers for the new state fire from its start.
        if( m_AnimatorStateTimer.m_NameHash != currentNameHash )
        {
            // Create a new animator state timer for this state.
            m_AnimatorStateTimer = new StateEventTimer( m_Animator.GetCurrentAnimatorStateInfo( 0 ).shortNameHash,
                                                        m_Animator.GetCurrentAnimatorStateInfo( 0 ).length );
        }

        // Update the main animator timer.
        m_AnimatorStateTimer.UpdateTime( m_Animator );
        // The animator timer passes the event list's count as its index, so sequential effect
        // variants in CreateEffect count every event timer that shares its hash; e.g. with two
        // event timers, index 2 counts both.
        UpdatedStateTimer( m_ActionData, m_AnimatorStateTimer, m_ActionEventTimers.Count );

        // Update all action event timers.
        for( int i = 0; i < m_ActionEventTimers.Count; ++i )
        {
            StateEventTimer timer = m_ActionEventTimers[i];
            timer.UpdateTime( m_Animator );
            // StateEventTimer is a struct, so the list element must be copied, advanced and
            // written back, or the advance would be lost.
            m_ActionEventTimers[i] = timer;
            UpdatedStateTimer( m_ActionData, m_ActionEventTimers[i], i );
        }

        //Update sound end
        for (int i = 0; i < m_LoopingSounds.Count; ++i)
        {
            LoopingSound loop = m_LoopingSounds[i];
            // A looping sound ends when its state hash is gone from both the event timers and the
            // current animator state, or when the animator's dead bool is set. After RemoveAt, --i
            // makes the next pass check the element that moved into this slot.
            if ( loop.Kill( GetActiveTimers() ) ||
                 m_Animator.GetBool( BattleChar.ANIMATOR_BOOL_DEAD ) )
            {
                m_LoopingSounds[i].CleanUp();
                m_LoopingSounds.RemoveAt( i );
                --i;
            }
        }

        //Update effect end
        for( int i = 0; i < m_LoopingEffects.Count; ++i )
        {
            // Same removal rule and index step as the sound loop above.
            LoopingEffect effect = m_LoopingEffects[i];
            if( effect.Kill( GetActiveTimers() ) ||
                 m_Animator.GetBool( BattleChar.ANIMATOR_BOOL_DEAD ) )
            {
                m_LoopingEffects[i].CleanUp();
                m_LoopingEffects.RemoveAt( i );
                --i;
            }
        }

        // Update only checks for expiry; the timer itself advances in LateUpdate.
        if( s_TimeScale.Active )
        {
            s_TimeScale.Update();
        }
    }

    void LateUpdate()
    {
        if( s_TimeScale.Active )
        {
            s_TimeScale.LateUpdate();
        }
    }

    private partial struct LoopingSound
    {
        public LoopingSound(PlaySoundResult playSoundResult, int stateNameHash, float fadeOutTime)
        {
            m_StateNameHash = stateNameHash;
            m_PlaySoundResult = playSoundResult;
            m_FadeOutTime = fadeOutTime;
        }

        /// <summary>
        /// Returns false as soon as any active timer carries this sound's state hash, and true when
        /// none does, including for an empty list.
        /// </summary>
        public bool Kill( List<StateEventTimer> activeStates )
        {
            int numTimers = activeStates.Count;
            for( int i = 0; i < numTimers; ++i )
            {
                if( activeStates[i].m_NameHash == m_StateNameHash )
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fades the sound out over m_FadeOutTime; an entry with no play result does nothing.
        /// </summary>
        public void CleanUp()
        {
            if (m_PlaySoundResult != null)
            {
                AudioManager.Instance.StopSound( m_PlaySoundResult, m_FadeOutTime );
            }
        }
    }

    private partial struct LoopingEffect
    {
        public LoopingEffect( GameObject effect, int stateNameHash, float customCleanUpDelay )
        {
            m_Effect = effect;
            m_StateNameHash = stateNameHash;
            m_CustomCleanUpDelay = customCleanUpDelay;
        }

        /// <summary>
        /// Same rule as LoopingSound.Kill: true only when no active timer has this effect's hash.
        /// </summary>
        public bool Kill(List<StateEventTimer> activeStates)
        {
            int numTimers = activeStates.Count;
            for (int i = 0; i < numTimers; ++i)
            {
                if (activeStates[i].m_NameHash == m_StateNameHash)
                {
                    return false;
                }
            }
            return true;
        }

        public void CleanUp()
        {
            if( m_Effect == null )
            {
                return;
            }

            // Any delay of zero or more is used as given, so 0 destroys without waiting. A
            // negative value such as -1 instead stops the child particle systems and waits out the
            // longest start lifetime; e.g. lifetimes 1.5 and 3 give a 3 s delay.
            if (m_CustomCleanUpDelay > -Util.EPSILON)
            {
                Destroy(m_Effect, m_CustomCleanUpDelay);
            }
            else
            {
                //Find the longest lasting particle system and use that as the destroy time after stopping the particle systems.
                float delay = 0.0f;
                ParticleSystem[] particleSystems = m_Effect.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem particleSystem in particleSystems)
                {
                    particleSystem.Stop();
                    delay = Mathf.Max(delay, particleSystem.startLifetime);
                }
                // With no particle systems the delay stays 0.
                Destroy(m_Effect, delay);
            }
        }
    }

    private partial struct TimeScale
    {
        public TimeScale( float duration, float timeScale, AnimationCurve fadeCurve )
        {
            Active = true;
            m_UpdatedThisFrame = false;
            m_Duration = duration;
            m_TimeScale = timeScale;
            m_Timer = 0.0f;
            m_FadeCurve = fadeCurve;
            // The constructor parameter is reused for the starting scale: Lerp from 1 toward the
            // target by the curve value at time 0, clamped to 0..1. With target 0.2 and a curve
            // starting at 0, time runs at 1.0 at first.
            timeScale = Mathf.Lerp( 1.0f, m_TimeScale, Mathf.Clamp01( m_FadeCurve.Evaluate( m_Timer / m_Duration ) ) );
            m_TimeEventHandle = TimeScaleManager.StartTimeEvent( timeScale, false );
        }

        public bool Active { get; private set; }

        /// <summary>
        /// Clears the per-frame flag and ends the event once the timer passes the duration.
        /// </summary>
        public void Update()
        {
            m_UpdatedThisFrame = false;
            if( m_Timer > m_Duration )
            {
                CleanUp();
            }
        }

        /// <summary>
        /// Advances only on the first call after Update cleared the flag, so the timer moves once
        /// per frame even if LateUpdate is reached more than once in that frame.
        /// </summary>
        public void LateUpdate()
        {
            if( m_UpdatedThisFrame )
            {
                return;
            }
            else
            {
                m_UpdatedThisFrame = true;
            }

            m_Timer += Time.deltaTime;
            float timeScale = Mathf.Lerp( 1.0f, m_TimeScale, Mathf.Clamp01( m_FadeCurve.Evaluate( m_Timer / m_Duration ) ) );
            // A lower bound on the scale: a curve value of 1 with a target of 0 still runs time at
            // 0.05.
            timeScale = Mathf.Max( timeScale, 0.05f );
            TimeScaleManager.UpdateTimeEvent( m_TimeEventHandle, timeScale, false );
        }

        public void CleanUp()
        {
            // With Active false, Update and LateUpdate stop forwarding to this event.
            Active = false;
            TimeScaleManager.EndTimeEvent( m_TimeEventHandle );
        }
    }

    /// <summary>
    /// Uses the first state entry whose hash equals the timer's, then tests each sound, effect,
    /// time-scale and shake entry for a crossing between last frame's and this frame's values. With
    /// no ActionData or no matching entry, nothing fires.
    /// </summary>
    private void UpdatedStateTimer( ActionData actionData, StateEventTimer timer, int timerIndex )
    {
        if( actionData == null )
        {
            return;
        }

        // Find the state data for this timer.
        ActionData.StateData stateData = null;
        int numStates = actionData.m_ActionStateData.Length;
        for( int i = 0; i < numStates; ++i )
        {
            if( timer.m_NameHash == actionData.m_ActionStateData[i].GetStateNameHash() )
            {
                stateData = actionData.m_ActionStateData[i];
                break;
            }
        }

        // Check if we found state data.
        if( stateData == null )
        {
            return;
        }

        // Check if we are at a state that needs triggering.
        int numSoundData = stateData.m_ActionSoundData.Length;
        for( int i = 0; i < numSoundData; ++i )
        {
            ActionData.SoundData soundData = stateData.m_ActionSoundData[i];

            // Use the animator time if true and there is a valid length.
            if( soundData.m_UseAnimatorTime && timer.m_AnimationLength > 0.0f )
            {
                if( CheckTriggerTime( soundData.m_TriggerTime, timer.m_LastFrameAnimationTime, timer.m_ThisFrameAnimationTime ) )
                {
                    TriggerSound( soundData, timer );
                }
            }
            else if( CheckTriggerTime( soundData.m_TriggerTime, timer.m_LastFrameTime, timer.m_ThisFrameTime ) )
            {
                TriggerSound( soundData, timer );
            }
        }

        int numEffectData = stateData.m_ActionEffectData.Length;
        for( int i = 0; i < numEffectData; ++i )
        {
            ActionData.EffectData effectData = stateData.m_ActionEffectData[i];
            if( CheckTriggerTime( effectData.m_TriggerTime, timer.m_LastFrameTime, timer.m_ThisFrameTime ) )
            {
                TriggerEffect( effectData, timer, timerIndex );
            }
        }

        int numTimeScaleData = stateData.m_ActionTimeScaleData.Length;
        for( int i = 0; i < numTimeScaleData; ++i )
        {
            ActionData.TimeScaleData timeScaleData = stateData.m_ActionTimeScaleData[i];
            if( CheckTriggerTime( timeScaleData.m_TriggerTime, timer.m_LastFrameTime, timer.m_ThisFrameTime ) )
            {
                TriggerTimeScale( timeScaleData );
            }
        }

        int numCameraShakeData = stateData.m_ActionCameraShakeData.Length;
        for( int i = 0; i < numCameraShakeData; ++i )
        {
            ActionData.CameraShakeData cameraShakeData = stateData.m_ActionCameraShakeData[i];
            if( CheckTriggerTime( cameraShakeData.m_TriggerTime, timer.m_LastFrameTime, timer.m_ThisFrameTime ) )
            {
                TriggerCameraShake( cameraShakeData );
            }
        }
    }

    /// <summary>
    /// For the second clause, a looping 0.8 s clip going from 0.75 to 0.15 s fires a trigger at
    /// 0.1, because time moved backwards and now stands past it. A plain crossing such as 0.3 to
    /// 0.35 fires a trigger at 0.32.
    /// </summary>
    private bool CheckTriggerTime(float triggerTime, float lastFrameTime, float thisFrameTime)
    {
        // Check if we crossed the trigger time this frame OR if it was right on the last frame and we overshot it this frame.
        return (lastFrameTime < triggerTime && thisFrameTime >= triggerTime) ||
               (lastFrameTime > thisFrameTime && thisFrameTime >= triggerTime);
    }

    private void TriggerSound( ActionData.SoundData soundData, StateEventTimer timer )
    {
        if (!m_IsSoundEnabled)
        {
            return;
        }

        // Skip all logic if we are not triggering on this occurrence.
        if (soundData.m_Probability < 1.0f && UnityEngine.Random.value > soundData.m_Probability)
        {
            return;
        }

        // Check if this sound loops.
        if (soundData.m_Loop)
        {
            // The firing timer's hash is stored with the sound so Update can stop it, with the
            // fade-out time, once that state or event ends.
            PlaySoundResult playSoundResult = AudioManager.Instance.PlaySound(soundData.m_AudioEvent, soundData.m_LoopFadeInTime, soundData.m_AppendGroundType);
            m_LoopingSounds.Add(new LoopingSound(playSoundResult, timer.m_NameHash, soundData.m_LoopFadeOutTime));
        }
        else
        {
            AudioManager.Instance.PlaySoundAndForget(soundData.m_AudioEvent, soundData.m_AppendGroundType);
        }
    }

    /// <summary>
    /// A timer with its own target spawns the effect there. Otherwise a spawn-on-target effect is
    /// created once on every stored action target, logging and skipping null entries, and other
    /// effects spawn on this character.
    /// </summary>
    private void TriggerEffect( ActionData.EffectData effectData, StateEventTimer timer, int timerIndex )
    {
        if( effectData.m_SpawnOnTarget )
        {
            if( timer.m_EventTarget == null )
            {
                for( int i = 0; i < m_ActionTargets.Count; ++i )
                {
                    GameObject target = m_ActionTargets[i];
                    if( target == null )
                    {
                        Debug.LogError( "ActionStateHandler.TriggerEffect: Null element in action targets list." );
                    }
                    else
                    {
                        CreateEffect( effectData, target.transform, timer, timerIndex );
                    }
                }
            }
            else
            {
                CreateEffect( effectData, timer.m_EventTarget.transform, timer, timerIndex );
            }
        }
        else
        {
            CreateEffect( effectData, this.transform, timer, timerIndex );
        }
    }

    /// <summary>
    /// Only one time-scale event runs at a time: a newer trigger ends the running one before
    /// starting its own.
    /// </summary>
    private void TriggerTimeScale( ActionData.TimeScaleData timeScaleData )
    {
        if( s_TimeScale.Active )
        {
            s_TimeScale.CleanUp();
        }
        s_TimeScale = new TimeScale( timeScaleData.m_Duration, timeScaleData.m_TimeScale, timeScaleData.m_FadeCurve );
    }

    private void TriggerCameraShake( ActionData.CameraShakeData cameraShakeData )
    {
        CameraMovementController controller = CameraMovementController.Instance();
        controller.StartShake( cameraShakeData.m_Strength, cameraShakeData.m_Duration );
    }

    /// <summary>
    /// An empty locator name spawns at the root itself. If the named lookup returns null, nothing
    /// is created.
    /// </summary>
    private void CreateEffect(ActionData.EffectData effectData, Transform rootTransform, StateEventTimer timer, int timerIndex)
    {
        // Find where to spawn the effect.
        Transform spawnPosition = rootTransform;
        if( effectData.m_SpawnLocatorName.Length > 0 )
        {
            spawnPosition = Core.Util.FindInTransformChildren( rootTransform, effectData.m_SpawnLocatorName );
        }

        if( spawnPosition == null )
        {
            // Nowhere to spawn.
            return;
        }

        // Pick an effect to spawn.
        int effectIndex = UnityEngine.Random.Range( 0, effectData.m_EffectVariantPrefabs.Length );

        // Check whether to use sequential order for effects.
        if( effectData.m_SequentialVariants )
        {
            // Count up number of effects created to determine sequence.
            effectIndex = 0;
            // Sequential mode counts earlier event timers with the same hash to pick the variant.
            // E.g. the third "Slash_Hit" event, at index 2 with three variants, takes variant 2,
            // and a fourth wraps to 3 % 3 = 0.
            for( int i = 0; i < timerIndex; ++i )
            {
                StateEventTimer otherTimer = m_ActionEventTimers[i];

                // Count matching state names.
                if( otherTimer.m_NameHash == timer.m_NameHash )
                {
                    effectIndex++;
                }
            }
            effectIndex %= effectData.m_EffectVariantPrefabs.Length;
        }

        // Spawn the effect.
        GameObject effect = effectData.m_EffectVariantPrefabs[effectIndex];
        // An empty slot in the variant array skips spawning for this trigger.
        if( effect == null )
        {
            return;
        }
        GameObject createdEffect = Instantiate( effect );

        // Setup the camera.
        SetupCharacterCamera( createdEffect );

        // Hook this up to the transform.
        if( effectData.m_SpawnAsChild )
        {
            // Whether parented or not, the world position and rotation are set from the spawn
            // point next, so the effect starts exactly on it; parenting only makes it follow
            // afterwards.
            createdEffect.transform.SetParent( spawnPosition, false );
        }

        // Force the transforms to match.
        createdEffect.transform.position = spawnPosition.position;
        createdEffect.transform.rotation = spawnPosition.rotation;

        // Keep track of this effect.
        if( effectData.m_Loop )
        {
            // Looping effects are kept for Update to clean up when their state ends; others are
            // destroyed after m_LifeTime seconds.
            m_LoopingEffects.Add( new LoopingEffect( createdEffect, timer.m_NameHash, effectData.m_CustomCleanUpDelay ) );
        }
        else
        {
            Destroy( createdEffect, effectData.m_LifeTime );
        }
    }

    /// <summary>
    /// Points the facing and billboard components anywhere in the effect at the owning character's
    /// camera. It reads m_Animator, so an animator must already be assigned.
    /// </summary>
    public void SetupCharacterCamera( GameObject effect )
    {
        BattleChar battleChar = m_Animator.GetComponentInParent<BattleChar>();
        if( battleChar == null
         || battleChar.characterCamera == null )
        {
            // No camera to find.
            return;
        }

        // Override camera on 3rd party scripts.
        AlwaysFaceCamera[] facingCameras = effect.GetComponentsInChildren<AlwaysFaceCamera>();
        foreach (AlwaysFaceCamera alwaysFaceCameraScript in facingCameras)
        {
            alwaysFaceCameraScript.m_Camera = battleChar.characterCamera;
        }

        AlwaysMatchCameraRotation[] cameraRotations = effect.GetComponentsInChildren<AlwaysMatchCameraRotation>();
        foreach( AlwaysMatchCameraRotation rotateCameraScript in cameraRotations )
        {
            rotateCameraScript.m_Camera = battleChar.characterCamera;
        }

        Billboard[] billboards = effect.GetComponentsInChildren<Billboard>();
        foreach( Billboard billboardCameraScript in billboards )
        {
            billboardCameraScript.m_Camera = battleChar.characterCamera;
        }
    }

    public void SetSoundsEnabled(bool enabled)
    {
        m_IsSoundEnabled = enabled;
        if( !enabled )
        {
            // The decrement followed by the increment leaves i at 0 on every pass, so each
            // iteration stops and removes the first element until the list is empty.
            for (int i = 0; i < m_LoopingSounds.Count; i--, ++i)
            {
                m_LoopingSounds[i].CleanUp();
                m_LoopingSounds.RemoveAt(i);
            }
        }
    }

    // Overrides the animator set on this character.
    public void SetAnimator( Animator animator )
    {
        // The state timer is not rebuilt here; Update replaces it on the next frame if the new
        // animator's current state hash differs.
        m_Animator = animator;
    }
}
