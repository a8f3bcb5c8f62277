// Stand-in for UnityEngine.ParticleSystem: plain state, no particles. The modules keep what is
// set (they write through to the system, as Unity's module handles do) and Play/Pause/Stop/
// Simulate track isPlaying/isPaused/isStopped/isEmitting, with children unless told otherwise.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12 }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] ParticleSystemCurveMode m_Mode;
            [SerializeField] float m_ConstantMin, m_ConstantMax, m_CurveMultiplier;
            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMin = 0f; m_ConstantMax = constant; m_CurveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) { m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; m_CurveMultiplier = 1f; }
            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float curveMultiplier { get => m_CurveMultiplier; set => m_CurveMultiplier = value; }
            public float Evaluate(float time, float lerpFactor = 1f) => m_Mode == ParticleSystemCurveMode.TwoConstants ? Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor) : m_ConstantMax;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] ParticleSystemGradientMode m_Mode;
            [SerializeField] Color m_ColorMin, m_ColorMax;
            public MinMaxGradient(Color color) { m_Mode = ParticleSystemGradientMode.Color; m_ColorMin = Color.black; m_ColorMax = color; }
            public MinMaxGradient(Color min, Color max) { m_Mode = ParticleSystemGradientMode.TwoColors; m_ColorMin = min; m_ColorMax = max; }
            public ParticleSystemGradientMode mode { get => m_Mode; set => m_Mode = value; }
            public Color color { get => m_ColorMax; set => m_ColorMax = value; }
            public Color colorMin { get => m_ColorMin; set => m_ColorMin = value; }
            public Color colorMax { get => m_ColorMax; set => m_ColorMax = value; }
            public Color Evaluate(float time, float lerpFactor = 1f) => m_Mode == ParticleSystemGradientMode.TwoColors ? Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor) : m_ColorMax;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Burst
        {
            [field: SerializeField] public float time { get; set; }
            [field: SerializeField] public MinMaxCurve count { get; set; }
            [field: SerializeField] public int cycleCount { get; set; }
            [field: SerializeField] public float repeatInterval { get; set; }
            public Burst(float time, short count) : this() { this.time = time; this.count = count; cycleCount = 1; repeatInterval = 0.01f; }
            public Burst(float time, MinMaxCurve count) : this() { this.time = time; this.count = count; cycleCount = 1; repeatInterval = 0.01f; }
        }

        // The modules are reference handles onto the system's state, as in Unity.
        [Serializable]
        public sealed class MainModule
        {
            [field: SerializeField] public float duration { get; set; } = 5f;
            [field: SerializeField] public bool loop { get; set; } = true;
            [field: SerializeField] public bool prewarm { get; set; }
            [field: SerializeField] public bool playOnAwake { get; set; } = true;
            [field: SerializeField] public MinMaxCurve startDelay { get; set; }
            [field: SerializeField] public MinMaxCurve startLifetime { get; set; } = 5f;
            [field: SerializeField] public MinMaxCurve startSpeed { get; set; } = 5f;
            [field: SerializeField] public MinMaxCurve startSize { get; set; } = 1f;
            [field: SerializeField] public MinMaxCurve startRotation { get; set; }
            [field: SerializeField] public MinMaxGradient startColor { get; set; } = Color.white;
            [field: SerializeField] public MinMaxCurve gravityModifier { get; set; }
            [field: SerializeField] public float simulationSpeed { get; set; } = 1f;
            [field: SerializeField] public ParticleSystemSimulationSpace simulationSpace { get; set; }
            [field: SerializeField] public bool useUnscaledTime { get; set; }
            [field: SerializeField] public int maxParticles { get; set; } = 1000;
            [field: SerializeField] public ParticleSystemStopAction stopAction { get; set; }
        }

        [Serializable]
        public sealed class EmissionModule
        {
            [SerializeField] Burst[] bursts = new Burst[0];
            [field: SerializeField] public bool enabled { get; set; } = true;
            [field: SerializeField] public MinMaxCurve rateOverTime { get; set; } = 10f;
            [field: SerializeField] public MinMaxCurve rateOverDistance { get; set; }
            public float rateOverTimeMultiplier { get => rateOverTime.constant; set { var r = rateOverTime; r.constant = value; rateOverTime = r; } }
            public float rateOverDistanceMultiplier { get => rateOverDistance.constant; set { var r = rateOverDistance; r.constant = value; rateOverDistance = r; } }
            public int burstCount { get => bursts.Length; set => Array.Resize(ref bursts, value); }
            public void SetBursts(Burst[] b) => bursts = (Burst[])b.Clone();
            public int GetBursts(Burst[] b) { int n = Math.Min(b.Length, bursts.Length); Array.Copy(bursts, b, n); return n; }
            public void SetBurst(int index, Burst burst) => bursts[index] = burst;
            public Burst GetBurst(int index) => bursts[index];
        }

        [Serializable]
        public sealed class ShapeModule
        {
            [field: SerializeField] public bool enabled { get; set; } = true;
            [field: SerializeField] public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            [field: SerializeField] public float radius { get; set; } = 1f;
            [field: SerializeField] public float angle { get; set; } = 25f;
            public Vector3 position { get; set; }
            public Vector3 rotation { get; set; }
            public Vector3 scale { get; set; } = Vector3.one;
        }

        [SerializeField] MainModule m_Main = new MainModule();
        [SerializeField] EmissionModule m_Emission = new EmissionModule();
        [SerializeField] ShapeModule m_Shape = new ShapeModule();
        bool playing, paused, emitting;

        public MainModule main => m_Main;
        public EmissionModule emission => m_Emission;
        public ShapeModule shape => m_Shape;
        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public bool isStopped => !playing && !paused;
        public bool isEmitting => isPlaying && emitting;
        public int particleCount => 0;
        public float time { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;
        public uint randomSeed { get; set; }

        // Unity's withChildren covers every system below this one in the hierarchy.
        void Each(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) { action(this); return; }
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) action(ps);
        }
        public void Play() => Play(true);
        public void Play(bool withChildren) => Each(withChildren, ps => { ps.playing = true; ps.paused = false; ps.emitting = true; });
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) => Each(withChildren, ps => { if (ps.playing || ps.time > 0f) { ps.paused = true; ps.playing = false; } });
        public void Stop() => Stop(true);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) =>
            Each(withChildren, ps => { ps.playing = ps.paused = ps.emitting = false; ps.time = 0f; });
        public void Clear(bool withChildren = true) { }
        public void Emit(int count) { }
        public bool IsAlive(bool withChildren = true) => isPlaying;
        /// <summary>Advances the (empty) system by t and leaves it paused, as Unity does.</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) =>
            Each(withChildren, ps => { ps.time = restart ? t : ps.time + t; ps.playing = false; ps.paused = true; ps.emitting = true; });
    }

    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }

    public sealed class ParticleSystemRenderer : Renderer
    {
        [field: SerializeField] public float minParticleSize { get; set; }
        [field: SerializeField] public float maxParticleSize { get; set; } = 0.5f;
        [field: SerializeField] public float sortingFudge { get; set; }
    }
}
