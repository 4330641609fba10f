using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Owns Time.timeScale: the base game speed times the scale of every running time event
    /// (slow motion and the like), or zero while paused. Events that affect audio also scale the
    /// audio time scale.
    /// </summary>
    public class TimeScaleManager : MonoBehaviour
    {
        public const int INVALID_HANDLE = -1;

        private struct TimeEvent
        {
            public float scale;
            public bool affectAudio;
        }

        private static TimeScaleManager s_Instance;
        private static float s_BaseTimeScale = 1f;
        private static int s_NextHandle;
        private static int s_PauseCount;
        private static readonly Dictionary<int, TimeEvent> s_Events = new Dictionary<int, TimeEvent>();

        public static TimeScaleManager Get()
        {
            if (s_Instance == null)
            {
                var go = new GameObject("TimeScaleManager");
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<TimeScaleManager>();
            }
            return s_Instance;
        }

        public static float GetBaseTimeScale()
        {
            return s_BaseTimeScale;
        }

        public static void SetBaseTimeScale(float timeScale)
        {
            s_BaseTimeScale = timeScale;
            Apply();
        }

        public static float GetAudioTimeScale()
        {
            float scale = s_BaseTimeScale;
            foreach (TimeEvent timeEvent in s_Events.Values)
            {
                if (timeEvent.affectAudio)
                {
                    scale *= timeEvent.scale;
                }
            }
            return scale;
        }

        public static int StartTimeEvent(float timeScale, bool affectAudio)
        {
            int handle = s_NextHandle++;
            s_Events[handle] = new TimeEvent { scale = timeScale, affectAudio = affectAudio };
            Apply();
            return handle;
        }

        public static void UpdateTimeEvent(int handle, float timeScale, bool affectAudio)
        {
            if (!s_Events.ContainsKey(handle))
            {
                return;
            }
            s_Events[handle] = new TimeEvent { scale = timeScale, affectAudio = affectAudio };
            Apply();
        }

        public static void EndTimeEvent(int handle)
        {
            if (s_Events.Remove(handle))
            {
                Apply();
            }
        }

        // A pause is one switch, not nested: UnPause resumes the game whoever paused it (the flee
        // popup's close resumes what the battle options paused, and their cancel pauses again).
        public void Pause()
        {
            s_PauseCount = 1;
            Apply();
        }

        public void UnPause()
        {
            s_PauseCount = 0;
            Apply();
        }

        // Frame time as the player feels it: unscaled by game speed or time events, zero while
        // paused.
        public float RealDeltaTime()
        {
            return s_PauseCount > 0 ? 0f : Time.unscaledDeltaTime;
        }

        private static void Apply()
        {
            if (s_PauseCount > 0)
            {
                Time.timeScale = 0f;
                return;
            }
            float scale = s_BaseTimeScale;
            foreach (TimeEvent timeEvent in s_Events.Values)
            {
                scale *= timeEvent.scale;
            }
            Time.timeScale = scale;
        }
    }
}
