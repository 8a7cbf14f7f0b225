// Stand-in for Unity's ParticleSystem (engine): a data holder with play state; no particles are simulated.
// Modules are structs that write through to their system, as in Unity. A playing system that does not loop
// stops by itself after duration + start lifetime (game time × simulation speed).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    public sealed class ParticleSystem : Component
    {
        internal float duration = 5f, simulationSpeed = 1f, shapeAngle = 25f;
        internal bool loop = true, emissionEnabled = true, shapeEnabled = true, triggerEnabled;
        internal MinMaxCurve startSize = 1f, startSpeed = 5f, startLifetime = 5f, rateOverTime = 10f;
        internal MinMaxGradient startColor = Color.white;
        internal Vector3 shapeScale = Vector3.one;
        internal List<Component> triggerColliders = new List<Component>();
        [NoCopy] bool playing, paused;
        [NoCopy] float startedAt, pausedAt;

        float Elapsed => (paused ? pausedAt : Time.time) - startedAt;
        public bool isPlaying => playing && !paused && (loop || Elapsed * simulationSpeed < duration + startLifetime.constantMax);
        public bool isPaused => playing && paused;

        public void Play(bool withChildren = true) { foreach (var ps in Systems(withChildren)) ps.PlayOne(); }
        public void Stop(bool withChildren = true) { foreach (var ps in Systems(withChildren)) ps.playing = ps.paused = false; }
        public void Pause(bool withChildren = true) { foreach (var ps in Systems(withChildren)) if (ps.isPlaying) { ps.paused = true; ps.pausedAt = Time.time; } }
        /// <summary>
        /// Does nothing, as no particles exist here; Unity's Clear removes every particle from the
        /// system, and from its child systems when withChildren is true.
        /// </summary>
        public void Clear(bool withChildren = true) { }

        void PlayOne()
        {
            if (paused) { startedAt += Time.time - pausedAt; paused = false; return; }
            if (isPlaying) return;
            playing = true; startedAt = Time.time;
        }
        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public TriggerModule trigger => new TriggerModule(this);

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration
            {
                get => ps.duration;
                set { if (ps.isPlaying) Debug.LogError("Setting the duration while system is still playing is not supported. Please wait until the system has stopped and all particles have expired or call Stop with ParticleSystemStopBehavior.StopEmittingAndClear to stop the system and clear all particles."); else ps.duration = value; }
            }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public float simulationSpeed { get => ps.simulationSpeed; set => ps.simulationSpeed = value; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
            public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.shapeEnabled; set => ps.shapeEnabled = value; }
            public float angle { get => ps.shapeAngle; set => ps.shapeAngle = value; }
            public Vector3 scale { get => ps.shapeScale; set => ps.shapeScale = value; }
        }

        public struct TriggerModule
        {
            readonly ParticleSystem ps;
            internal TriggerModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.triggerEnabled; set => ps.triggerEnabled = value; }
            public void SetCollider(int index, Component collider)
            {
                while (ps.triggerColliders.Count <= index) ps.triggerColliders.Add(null);
                ps.triggerColliders[index] = collider;
            }
            public Component GetCollider(int index) => index < ps.triggerColliders.Count ? ps.triggerColliders[index] : null;
        }

        // Unity: constant aliases constantMax, so new MinMaxCurve(c) has constantMin 0.
        [System.Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = 0f; constantMax = constant; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public float constant { get => constantMax; set => constantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        // Unity: color aliases colorMax, so new MinMaxGradient(c) has a black colorMin.
        [System.Serializable]
        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public MinMaxGradient(Color color) { colorMin = new Color(0f, 0f, 0f, 1f); colorMax = color; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; }
            public Color color { get => colorMax; set => colorMax = value; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
