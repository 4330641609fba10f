// Stands in for UnityEngine.ParticleSystem: keeps its settings and a playing flag; no particles are simulated.
using System;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = 0; constantMax = constant; curveMultiplier = 1; curve = null; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { mode = ParticleSystemCurveMode.Curve; constantMin = 0; constantMax = 0; curveMultiplier = multiplier; this.curve = curve; }
            public float Evaluate(float time) => mode == ParticleSystemCurveMode.Curve && curve != null ? curve.Evaluate(time) * curveMultiplier : constantMax;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get => colorMax; set => colorMax = value; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
            public Burst(float time, short count) { this.time = time; this.count = count; cycleCount = 1; repeatInterval = 0.01f; }
            public Burst(float time, float count) { this.time = time; this.count = count; cycleCount = 1; repeatInterval = 0.01f; }
            public Burst(float time, MinMaxCurve count) { this.time = time; this.count = count; cycleCount = 1; repeatInterval = 0.01f; }
        }
        internal sealed class Settings
        {
            public float duration = 5f, simulationSpeed = 1f;
            public bool loop = true, playOnAwake = true;
            public MinMaxCurve startLifetime = 5f, startDelay = 0f, startSize = 1f, startSpeed = 5f, startRotation = 0f, rateOverTime = 10f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public bool emissionEnabled = true;
            public Burst[] bursts = new Burst[0];
        }
        public struct MainModule
        {
            internal Settings s;
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public float simulationSpeed { get => s.simulationSpeed; set => s.simulationSpeed = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public float startLifetimeMultiplier { get => s.startLifetime.constant; set { var c = s.startLifetime; c.constant = value; s.startLifetime = c; } }
            public MinMaxCurve startDelay { get => s.startDelay; set => s.startDelay = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startRotation { get => s.startRotation; set => s.startRotation = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => s.scalingMode; set => s.scalingMode = value; }
        }
        public struct EmissionModule
        {
            internal Settings s;
            public bool enabled { get => s.emissionEnabled; set => s.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => s.rateOverTime.constant; set { var c = s.rateOverTime; c.constant = value; s.rateOverTime = c; } }
            public int burstCount { get => s.bursts.Length; set => Array.Resize(ref s.bursts, value); }
            public Burst GetBurst(int index) => s.bursts[index];
            public void SetBurst(int index, Burst burst) => s.bursts[index] = burst;
            public void SetBursts(Burst[] bursts) => s.bursts = (Burst[])bursts.Clone();
            public int GetBursts(Burst[] bursts) { Array.Copy(s.bursts, bursts, Math.Min(bursts.Length, s.bursts.Length)); return s.bursts.Length; }
        }

        readonly Settings settings = new Settings();
        float playStart = -1;
        bool paused;
        public MainModule main => new MainModule { s = settings };
        public EmissionModule emission => new EmissionModule { s = settings };
        public float startLifetime { get => settings.startLifetime.constant; set { var c = settings.startLifetime; c.constant = value; settings.startLifetime = c; } }
        public Color startColor { get => settings.startColor.color; set => settings.startColor = value; }
        public float startSize { get => settings.startSize.constant; set => settings.startSize = value; }
        public float startSpeed { get => settings.startSpeed.constant; set => settings.startSpeed = value; }
        public float duration => settings.duration;
        public float emissionRate { get => settings.rateOverTime.constant; set => settings.rateOverTime = value; }
        public float startRotation { get => settings.startRotation.constant; set => settings.startRotation = value; }
        public bool loop { get => settings.loop; set => settings.loop = value; }
        public float time { get => playStart < 0 ? 0 : Time.time - playStart; set => playStart = Time.time - value; }
        public bool isPlaying => playStart >= 0 && !paused && (settings.loop || time < settings.duration + settings.startLifetime.constant);
        public bool isEmitting => isPlaying && (settings.loop || time < settings.duration);
        public bool isStopped => !isPlaying && !paused;
        public bool isPaused => paused;
        public int particleCount => 0;
        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) { if (!p.paused || p.playStart < 0) p.playStart = Time.time; p.paused = false; } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { foreach (var p in Systems(withChildren)) { p.playStart = -1; p.paused = false; } }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var p in Systems(withChildren)) p.paused = true; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { }
        public void Simulate(float t) => Simulate(t, true, true);
        public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true);
        public void Simulate(float t, bool withChildren, bool restart) { foreach (var p in Systems(withChildren)) { p.playStart = Time.time - (restart ? t : p.time + t); p.paused = true; } }
        public void Emit(int count) { }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) { foreach (var p in Systems(withChildren)) if (p.isPlaying) return true; return false; }
    }

    public sealed class ParticleSystemRenderer : Renderer { }
}
