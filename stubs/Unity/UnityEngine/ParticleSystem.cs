// Stand-in for UnityEngine.ParticleSystem: plain state, no particles. The modules keep what is
// set (they write through to the system, as Unity's module handles do) and Play/Pause/Stop/
// Simulate track isPlaying/isPaused, with children unless told otherwise.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] ParticleSystemCurveMode m_Mode;
            [SerializeField] float m_ConstantMin, m_ConstantMax, m_CurveMultiplier;
            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMin = 0f; m_ConstantMax = constant; m_CurveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) { m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; m_CurveMultiplier = 1f; }
            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] ParticleSystemGradientMode m_Mode;
            [SerializeField] Color m_ColorMin, m_ColorMax;
            public MinMaxGradient(Color color) { m_Mode = ParticleSystemGradientMode.Color; m_ColorMin = Color.black; m_ColorMax = color; }
            public MinMaxGradient(Color min, Color max) { m_Mode = ParticleSystemGradientMode.TwoColors; m_ColorMin = min; m_ColorMax = max; }
            public Color color { get => m_ColorMax; set => m_ColorMax = value; }
            public Color colorMin { get => m_ColorMin; set => m_ColorMin = value; }
            public Color colorMax { get => m_ColorMax; set => m_ColorMax = value; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // The modules are reference handles onto the system's state, as in Unity.
        [Serializable]
        public sealed class MainModule
        {
            [field: SerializeField] public MinMaxCurve startSpeed { get; set; } = 5f;
            [field: SerializeField] public MinMaxGradient startColor { get; set; } = Color.white;
        }

        [Serializable]
        public sealed class EmissionModule
        {
            [field: SerializeField] public bool enabled { get; set; } = true;
            [field: SerializeField] public MinMaxCurve rateOverTime { get; set; } = 10f;
            [field: SerializeField] public MinMaxCurve rateOverDistance { get; set; }
        }

        [SerializeField] MainModule m_Main = new MainModule();
        [SerializeField] EmissionModule m_Emission = new EmissionModule();
        bool playing, paused;

        public MainModule main => m_Main;
        public EmissionModule emission => m_Emission;
        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public float time { get; set; }

        // Unity's withChildren covers every system below this one in the hierarchy.
        void Each(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) { action(this); return; }
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) action(ps);
        }
        public void Play() => Play(true);
        public void Play(bool withChildren) => Each(withChildren, ps => { ps.playing = true; ps.paused = false; });
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) => Each(withChildren, ps => { if (ps.playing || ps.time > 0f) { ps.paused = true; ps.playing = false; } });
        public void Stop() => Stop(true);
        /// <summary>
        /// stopBehavior is ignored here: both values reset time to 0 at once, whereas in Unity
        /// StopEmitting lets live particles finish and StopEmittingAndClear removes them.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) =>
            Each(withChildren, ps => { ps.playing = ps.paused = false; ps.time = 0f; });
        /// <summary>Advances the (empty) system by t and leaves it paused, as Unity does.</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) =>
            Each(withChildren, ps => { ps.time = restart ? t : ps.time + t; ps.playing = false; ps.paused = true; });
    }
}
