/*
 * Drives a value from 0 to 1 over time and hands the curve's output to subclasses, which lerp a
 * start and end value onto a transform. Update waits out an optional delay, then advances the
 * normalized value at a per-second rate set by PlayForward or PlayReverse. UpdateLoop then
 * restarts or stops playback whenever an end is reached. Tween<T> adds the typed start and end
 * values that subclasses read in OnUpdate.
 */
using System;
using UnityEngine;

namespace Tweening
{
    public abstract partial class Tween : MonoBehaviour
    {
        [SerializeField] private bool m_PlayOnStart;
        [SerializeField] private float m_Duration;
        [SerializeField] private AnimationCurve m_Curve;
        /// <summary>
        /// Zero or less repeats without end; a positive count stops after that many arrivals at an
        /// end.
        /// </summary>
        [SerializeField] private int m_LoopCount;
        [SerializeField] private float m_Delay;

        /// <summary>
        /// Time of the curve's last key, so the full 0..1 range sweeps the whole curve; it is 0 for
        /// a curve with no keys.
        /// </summary>
        private float m_CurveTime;
        private float m_NormalizedValue;
        private int m_CurrentLoop;
        private bool m_Playing;
        /// <summary>
        /// Signed rate in normalized units per second; its sign also tells Stop which end to return
        /// to.
        /// </summary>
        private float m_IncrementPerFrame;
        /// <summary>
        /// Null until a delay starts. It keeps its value after the delay ends, so the delay runs
        /// once per play, and is cleared only when the loop count finishes or a ResetAndPlay method
        /// runs.
        /// </summary>
        private float? m_DelayTimer;

        // Applies the curve's value for the current point of the tween.
        protected abstract void OnUpdate(float tweenValue);

        public bool playOnStart
        {
            get { return m_PlayOnStart; }
            set { m_PlayOnStart = value; }
        }

        public float duration
        {
            get { return m_Duration; }
            set { m_Duration = Mathf.Max(0, value); }
        }

        public AnimationCurve curve
        {
            get { return m_Curve; }
            set
            {
                m_Curve = value;
                m_CurveTime = m_Curve.length > 0 ? m_Curve[m_Curve.length - 1].time : 0.0f;
            }
        }

        public int loopCount
        {
            get { return m_LoopCount; }
            set { m_LoopCount = Mathf.Max(0, value); }
        }

        public float normalizedValue
        {
            get { return m_NormalizedValue; }
        }

        public int currentLoop
        {
            get { return m_CurrentLoop; }
        }

        protected virtual void Awake()
        {
            m_CurveTime = m_Curve.length > 0 ? m_Curve[m_Curve.length - 1].time : 0.0f;
        }

        protected virtual void Start()
        {
            if (m_PlayOnStart)
            {
                PlayForward();
            }
        }

        private void Update()
        {
            if (m_Playing)
            {
                if (UpdateDelay())
                {
                    return;
                }

                // Duration 2 gives a rate of 0.5, so at 60 frames per second each frame adds about
                // 0.0083. SetNormalizedValue clamps the result to 0..1, which lets UpdateLoop
                // detect an end by exact comparison.
                SetNormalizedValue(m_NormalizedValue + (m_IncrementPerFrame * Time.deltaTime));
                UpdateLoop();
            }
        }

        private bool UpdateDelay()
        {
            // Once set, the timer is not recreated, so later frames only add to it; Mathf.Min caps
            // it at m_Delay, after which this returns false every frame.
            if (m_Delay > 0.0f && !m_DelayTimer.HasValue)
            {
                m_DelayTimer = 0.0f;
            }

            if (m_DelayTimer.HasValue)
            {
                m_DelayTimer = Mathf.Min(m_DelayTimer.Value + Time.deltaTime, m_Delay);
                if (m_DelayTimer < m_Delay)
                {
                    return true;
                }
            }
            return false;
        }

        private void UpdateLoop()
        {
            // Jumping to the opposite end keeps the same direction, so a forward tween restarts
            // from 0 rather than playing back, and the new value is applied on the next frame. A
            // reverse play started from 0 jumps straight to 1 here.
            if (m_NormalizedValue == 0.0f || m_NormalizedValue == 1.0f)
            {
                if (m_LoopCount <= 0)
                {
                    m_NormalizedValue = 1.0f - m_NormalizedValue;
                }
                else
                {
                    // Each arrival at an end counts as one loop. With loopCount 2, the first
                    // arrival flips and continues, and the second stops playback and resets the
                    // counter and delay.
                    ++m_CurrentLoop;
                    if (m_CurrentLoop < m_LoopCount)
                    {
                        m_NormalizedValue = 1.0f - m_NormalizedValue;
                    }
                    else
                    {
                        m_CurrentLoop = 0;
                        m_DelayTimer = null;
                        m_Playing = false;
                    }
                }
            }
        }

        public void SetNormalizedValue(float value)
        {
            m_NormalizedValue = Mathf.Clamp01(value);
            // With the curve's last key at time 3, a normalized value of 0.5 evaluates the curve
            // at 1.5.
            Single val = m_Curve.Evaluate(m_NormalizedValue * m_CurveTime);
            OnUpdate(val);
        }

        [ContextMenu("Play Forward")]
        public void PlayForward()
        {
            // A zero duration uses a rate of 1000 per second, so a typical frame overshoots and
            // the clamp finishes the tween at once.
            m_IncrementPerFrame = m_Duration > 0.0f ? 1.0f / m_Duration : 1000.0f;
            m_Playing = true;
        }

        [ContextMenu("Play Reverse")]
        public void PlayReverse()
        {
            m_IncrementPerFrame = m_Duration > 0.0f ? -1.0f / m_Duration : -1000.0f;
            m_Playing = true;
        }

        public void Stop()
        {
            m_Playing = false;
            // Returns to the starting end of the last direction played: 0 after PlayForward, 1
            // after PlayReverse.
            SetNormalizedValue(m_IncrementPerFrame < 0.0f ? 1.0f : 0.0f);
        }

        public void Pause()
        {
            m_Playing = false;
        }

        public void Resume()
        {
            m_Playing = true;
        }

        public void ResetAndPlayForward()
        {
            // Clearing the timer lets the delay run again before this play.
            m_DelayTimer = null;
            SetNormalizedValue(0.0f);
            PlayForward();
        }

        public void ResetAndPlayReverse()
        {
            m_DelayTimer = null;
            SetNormalizedValue(1.0f);
            PlayReverse();
        }
    }

    public abstract partial class Tween<T> : Tween
    {
        [SerializeField] protected T m_Start;
        [SerializeField] protected T m_End;

        /// <summary>
        /// Start and end begin as the type's default, for example Vector3.zero.
        /// </summary>
        protected Tween()
        {
            m_Start = default(T);
            m_End = default(T);
        }

        public T start
        {
            get { return m_Start; }
            set { m_Start = value; }
        }

        public T end
        {
            get { return m_End; }
            set { m_End = value; }
        }
    }
}
