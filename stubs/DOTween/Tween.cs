// Stands in for DOTween (DG.Tweening): Tween, Tweener and Sequence, a small tween engine whose tweens
// move their values over the engine stand-in's frames (driven by DOTween's hidden updater).
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target, id;
        internal float duration, delay, elapsed;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal bool independentUpdate, autoKill = true, relative;
        internal bool started, active = true, playing = true, completed;
        internal Sequence parent;
        internal TweenCallback onStart, onUpdate, onComplete, onKill;

        internal abstract void Startup();
        internal abstract void Render(float time);

        internal bool Finished => loops >= 0 && completedLoops >= loops;

        // Moves the tween on by dt seconds, fires its callbacks and kills it once it is done.
        internal void Advance(float dt)
        {
            if (!active || !playing || Finished) return;
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f) return;
                dt = -delay;
                delay = 0f;
            }
            if (!started) Start();
            elapsed += dt;
            while (elapsed >= duration && !Finished)
            {
                completedLoops++;
                if (Finished) { elapsed = duration; break; }
                elapsed = duration > 0f ? elapsed - duration : 0f;
                OnLoopRestart();
                if (duration <= 0f) break;
            }
            RenderLoop();
            onUpdate?.Invoke();
            if (Finished) Finish();
        }

        internal void Start()
        {
            started = true;
            Startup();
            onStart?.Invoke();
        }

        internal virtual void OnLoopRestart() { }

        void RenderLoop()
        {
            float t = elapsed;
            if (loopType == LoopType.Yoyo && completedLoops % 2 == 1 && !Finished) t = duration - t;
            if (loopType == LoopType.Yoyo && Finished && loops % 2 == 0) t = 0f;
            Render(t);
        }

        void Finish()
        {
            completed = true;
            onComplete?.Invoke();
            if (autoKill) Kill();
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete && !Finished) Complete();
            if (!active) return;
            active = false;
            DOTween.tweens.Remove(this);
            onKill?.Invoke();
        }

        public void Complete()
        {
            if (!active || Finished) return;
            if (!started) Start();
            delay = 0f;
            if (loops < 0) { RenderLoop(); return; }
            completedLoops = loops;
            elapsed = duration;
            RenderLoop();
            onUpdate?.Invoke();
            Finish();
        }

        public void Play() => playing = true;
        public void Pause() => playing = false;
    }

    public class Tweener : Tween
    {
        readonly Func<Tweener, Action<float>> setup;
        Action<float> apply;

        internal Tweener(object target, float duration, Func<Tweener, Action<float>> setup)
        {
            this.target = target;
            this.duration = duration;
            this.setup = setup;
        }

        internal override void Startup() => apply = setup(this);

        internal override void Render(float time)
        {
            float k = duration > 0f ? time / duration : 1f;
            apply?.Invoke(Easing.Evaluate(ease, k, overshoot));
        }
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        readonly List<(float at, TweenCallback cb)> callbacks = new List<(float, TweenCallback)>();
        float lastAppendAt, lastTime;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) { lastAppendAt = duration; return Insert(duration, t); }
        public Sequence Join(Tween t) => Insert(lastAppendAt, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null) return this;
            DOTween.tweens.Remove(t);
            t.parent = this;
            items.Add((atPosition, t));
            duration = Math.Max(duration, atPosition + t.delay + t.duration);
            return this;
        }

        public Sequence AppendInterval(float interval) { duration += interval; return this; }

        public Sequence AppendCallback(TweenCallback callback)
        {
            callbacks.Add((duration, callback));
            return this;
        }

        internal override void Startup() { lastTime = -1f; }

        internal override void OnLoopRestart()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var t = items[i].tween;
                if (!t.started) continue;
                t.completed = false;
                t.elapsed = 0f;
                t.Render(0f);
            }
            lastTime = -1f;
        }

        internal override void Render(float time)
        {
            float k = duration > 0f ? time / duration : 1f;
            time = Easing.Evaluate(ease, k, overshoot) * duration;
            foreach (var (at, tween) in items)
            {
                float local = time - at - tween.delay;
                if (local < 0f || tween.completed || !tween.active) continue;
                if (!tween.started) tween.Start();
                bool done = local >= tween.duration;
                tween.elapsed = done ? tween.duration : local;
                tween.Render(tween.elapsed);
                tween.onUpdate?.Invoke();
                if (done)
                {
                    tween.completed = true;
                    tween.onComplete?.Invoke();
                }
            }
            foreach (var (at, cb) in callbacks)
                if (at > lastTime && at <= time) cb?.Invoke();
            lastTime = time;
        }
    }
}
