// Stands in for UnityEngine.ParticleSystem: keeps its settings and a playing flag; no particles are simulated.
using System;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public float constantMax { get; set; }
            public AnimationCurve curve { get; set; }
            public AnimationCurve curveMax { get => curve; set => curve = value; }
            public float curveMultiplier { get; set; }
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMax = constant; curve = null; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
        }
        internal sealed class Settings
        {
            public float duration = 5f;
            public MinMaxCurve startLifetime = 5f, startDelay = 0f, startRotation = 0f, rateOverTime = 10f, startSpeed = 5f, startSize = 1f;
            public MinMaxGradient startColor = Color.white;
            public Burst[] bursts = new Burst[0];
        }
        public struct MainModule
        {
            internal Settings s;
            public float duration { get => s.duration; set => s.duration = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startDelay { get => s.startDelay; set => s.startDelay = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
        }
        public struct EmissionModule
        {
            internal Settings s;
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
            public int burstCount { get => s.bursts.Length; set => Array.Resize(ref s.bursts, value); }
            public Burst GetBurst(int index) => s.bursts[index];
        }

        readonly Settings settings = new Settings();
        float playStart = -1;
        bool paused;
        public MainModule main => new MainModule { s = settings };
        public EmissionModule emission => new EmissionModule { s = settings };
        public float startLifetime { get => settings.startLifetime.constant; set => settings.startLifetime = value; }
        public float startRotation { get => settings.startRotation.constant; set => settings.startRotation = value; }
        public float startSpeed { get => settings.startSpeed.constant; set => settings.startSpeed = value; }
        public float startSize { get => settings.startSize.constant; set => settings.startSize = value; }
        public float emissionRate { get => settings.rateOverTime.constant; set => settings.rateOverTime = value; }
        public float time => playStart < 0 ? 0 : Time.time - playStart;
        /// <summary>
        /// With no loop setting, isPlaying turns false once duration plus the constant start
        /// lifetime has passed since Play, while Unity keeps a looping system playing until it is
        /// stopped.
        /// </summary>
        public bool isPlaying => playStart >= 0 && !paused && time < settings.duration + settings.startLifetime.constant;
        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) { if (!p.paused || p.playStart < 0) p.playStart = Time.time; p.paused = false; } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (var p in Systems(withChildren)) { p.playStart = -1; p.paused = false; } }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var p in Systems(withChildren)) p.paused = true; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { }
        public void Simulate(float t) => Simulate(t, true, true);
        public void Simulate(float t, bool withChildren, bool restart) { foreach (var p in Systems(withChildren)) { p.playStart = Time.time - (restart ? t : p.time + t); p.paused = true; } }
    }

    public sealed class ParticleSystemRenderer : Renderer { }
}
