using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

// What an action plays as its animator moves through its states: the action's data, the timers
// of the animator state and of the action's events, the targets, and the looping sounds, effects
// and time scale still running.
public partial class ActionStateHandler
{
    public partial struct StateEventTimer
    {
        public string m_Name;
        public int m_NameHash;
        public float m_LastFrameTime;
        public float m_ThisFrameTime;
        public float m_LastFrameAnimationTime;
        public float m_ThisFrameAnimationTime;
        public float m_AnimationLength;
        public GameObject m_EventTarget;
    }

    private partial struct LoopingSound
    {
        private PlaySoundResult m_PlaySoundResult;
        private int m_StateNameHash;
        private float m_FadeOutTime;
    }

    private partial struct LoopingEffect
    {
        private GameObject m_Effect;
        private int m_StateNameHash;
        private float m_CustomCleanUpDelay;
    }

    private partial struct TimeScale
    {
        private bool m_UpdatedThisFrame;
        private float m_Duration;
        private float m_TimeScale;
        private float m_Timer;
        private AnimationCurve m_FadeCurve;
        private int m_TimeEventHandle;
    }

    // The time scale change an action asked for; one at a time for every handler.
    private static TimeScale s_TimeScale;

    public ActionData m_ActionData;
    public Animator m_ForceUseAnimator;

    private Animator m_Animator;
    private StateEventTimer m_AnimatorStateTimer;
    private List<StateEventTimer> m_ActionEventTimers = new List<StateEventTimer>();
    private List<GameObject> m_ActionTargets = new List<GameObject>();
    private List<LoopingSound> m_LoopingSounds = new List<LoopingSound>();
    private List<LoopingEffect> m_LoopingEffects = new List<LoopingEffect>();
    private bool m_IsSoundEnabled = true;
}
