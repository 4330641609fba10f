// Stands in for the Spine runtime's animation state (Spine): tracks of queued animations whose time runs
// on as the state is updated; a non-looping animation raises Complete when its time runs out and the
// next queued one follows, after the events of its data (prefab data's clips) are raised. Nothing is drawn or posed.
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        // With no skeleton data to read, an animation lasts this long.
        internal const float DefaultDuration = 1f;

        internal string name;
        public float duration;
        // The names of its timeline's events, raised as it ends.
        internal string[] events = new string[0];

        public Animation(string name, float duration)
        {
            this.name = name;
            this.duration = duration;
        }

        public float Duration => duration;
    }

    public class EventData
    {
        public string name;
    }

    public class Event
    {
        public EventData Data { get; internal set; }
    }

    public class TrackEntry
    {
        public Animation animation;
        public float time, endTime, timeScale = 1f;
        internal bool loop, completed;
        internal float delay;
        internal TrackEntry next;

        public Animation Animation => animation;
        public float Time { get => time; set => time = value; }
        public float EndTime { get => endTime; set => endTime = value; }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(AnimationState state, int trackIndex, int loopCount);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

        public event TrackEntryDelegate Complete;
        public event EventDelegate Event;

        readonly SkeletonData data;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(SkeletonData data) { this.data = data; }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < tracks.Count ? tracks[trackIndex] : null;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = NewEntry(animationName, loop, 0f);
            while (tracks.Count <= trackIndex) tracks.Add(null);
            tracks[trackIndex] = entry;
            return entry;
        }

        // A delay of 0 or less starts the animation that long after the end of the one before it.
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var last = GetCurrent(trackIndex);
            if (last == null) return SetAnimation(trackIndex, animationName, loop);
            while (last.next != null) last = last.next;
            if (delay <= 0f) delay += last.endTime;
            last.next = NewEntry(animationName, loop, delay);
            return last.next;
        }

        TrackEntry NewEntry(string animationName, bool loop, float delay)
        {
            var animation = data.FindAnimation(animationName);
            return new TrackEntry { animation = animation, loop = loop, delay = delay, endTime = animation.duration };
        }

        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                var entry = tracks[i];
                if (entry == null) continue;
                float before = entry.time;
                entry.time += delta * entry.timeScale;
                if (entry.endTime > 0f && entry.time >= entry.endTime)
                {
                    int count = (int)(entry.time / entry.endTime);
                    if (entry.loop ? count > (int)(before / entry.endTime) : !entry.completed)
                    {
                        entry.completed = true;
                        foreach (var name in entry.animation.events) Event?.Invoke(this, i, new Event { Data = new EventData { name = name } });
                        Complete?.Invoke(this, i, count);
                    }
                }
                var next = entry.next;
                if (next != null && entry.time >= next.delay)
                {
                    next.time = entry.time - next.delay;
                    tracks[i] = next;
                }
            }
        }
    }
}
