// Stands in for DOTween (DG.Tweening): the DOTween class that keeps the running tweens and moves them on
// each frame of the engine stand-in through a hidden updater object.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8, W = 16 }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenUpdater updater;

        public static void Init() => EnsureUpdater();

        internal static T Add<T>(T t) where T : Tween
        {
            EnsureUpdater();
            tweens.Add(t);
            return t;
        }

        static void EnsureUpdater()
        {
            if (updater != null) return;
            var go = new GameObject("[DOTween]");
            go.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(go);
            updater = go.AddComponent<DOTweenUpdater>();
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (Equals(t.target, targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            var all = tweens.ToArray();
            foreach (var t in all) t.Kill(complete);
            return all.Length;
        }

        public static void Clear(bool destroy = false)
        {
            foreach (var t in tweens) t.active = false;
            tweens.Clear();
        }

        internal static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active) continue;
                // A tween whose target object was destroyed is dropped without its callbacks.
                if (t.TargetGone) { t.active = false; tweens.Remove(t); continue; }
                t.Advance(t.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }
    }

    internal class DOTweenUpdater : MonoBehaviour
    {
        void Update() => DOTween.Update();
    }
}
