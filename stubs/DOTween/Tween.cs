// Stands in for DOTween (DG.Tweening): Tween, Tweener and Sequence, a small tween engine whose tweens
// move their values over the engine stand-in's frames (driven by DOTween's hidden updater).
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal int loops = 1, completedLoops;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal bool independentUpdate, relative;
        internal bool started, active = true, completed;
        internal TweenCallback onComplete;

        internal abstract void Startup();
        internal abstract void Render(float time);

        internal bool Finished => loops >= 0 && completedLoops >= loops;
        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        // Moves the tween on by dt seconds; once done it fires OnComplete and is killed.
        internal void Advance(float dt)
        {
            if (!active || Finished) return;
            if (!started) { started = true; Startup(); }
            elapsed += dt;
            while (elapsed >= duration && !Finished)
            {
                completedLoops++;
                if (Finished) { elapsed = duration; break; }
                elapsed = duration > 0f ? elapsed - duration : 0f;
                OnLoopRestart();
                if (duration <= 0f) break;
            }
            Render(elapsed);
            if (Finished) Finish();
        }

        internal virtual void OnLoopRestart() { }

        void Finish()
        {
            completed = true;
            onComplete?.Invoke();
            Kill(false);
        }

        // Completing first jumps the tween to its end and fires its OnComplete (an endless loop stays where it is).
        internal void Kill(bool complete)
        {
            if (!active) return;
            if (complete && loops >= 0 && !Finished)
            {
                if (!started) { started = true; Startup(); }
                completedLoops = loops;
                elapsed = duration;
                Render(elapsed);
                completed = true;
                onComplete?.Invoke();
            }
            active = false;
            DOTween.tweens.Remove(this);
        }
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

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t)
        {
            DOTween.tweens.Remove(t);
            items.Add((duration, t));
            duration += t.duration;
            return this;
        }

        public Sequence AppendInterval(float interval) { duration += interval; return this; }

        internal override void Startup() { }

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
        }

        internal override void Render(float time)
        {
            float k = duration > 0f ? time / duration : 1f;
            time = Easing.Evaluate(ease, k, overshoot) * duration;
            foreach (var (at, tween) in items)
            {
                float local = time - at;
                if (local < 0f || tween.completed || !tween.active || tween.TargetGone) continue;
                if (!tween.started) { tween.started = true; tween.Startup(); }
                bool done = local >= tween.duration;
                tween.elapsed = done ? tween.duration : local;
                tween.Render(tween.elapsed);
                if (done)
                {
                    tween.completed = true;
                    tween.onComplete?.Invoke();
                }
            }
        }
    }
}
