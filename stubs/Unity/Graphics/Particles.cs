// Stand-in for Unity's ParticleSystem (UnityEngine). Nothing is simulated or drawn: the system
// keeps its play state, its module settings, and the particles emitted with Emit, each of which
// lives for the start lifetime (by Time.time).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    // As in Unity, a particle system comes with its renderer
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        private readonly List<float> m_BirthTimes = new List<float>();
        private bool m_Playing;
        private bool m_EmissionEnabled = true;
        private float m_Duration = 5f, m_StartLifetime = 5f;
        private int m_MaxParticles = 1000;
        private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }
            public Color color { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        /// <summary>The main settings; a copy still reads and writes its system, as in Unity.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public float startLifetimeMultiplier { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public int maxParticles { get => m_System.m_MaxParticles; set => m_System.m_MaxParticles = value; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying => m_Playing;

        /// <summary>Particles emitted that are still within their lifetime, at most maxParticles.</summary>
        public int particleCount
        {
            get
            {
                float now = Time.time;
                m_BirthTimes.RemoveAll(t => now - t >= m_StartLifetime);
                return m_BirthTimes.Count;
            }
        }

        /// <summary>
        /// Only sets the play flag here, so nothing is emitted over time; a playing Unity system
        /// emits by its emission module's rates.
        /// </summary>
        public void Play(bool withChildren = true) => ForEach(withChildren, ps => ps.m_Playing = true);

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
            => ForEach(withChildren, ps =>
            {
                ps.m_Playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_BirthTimes.Clear();
            });

        public void Clear(bool withChildren = true) => ForEach(withChildren, ps => ps.m_BirthTimes.Clear());

        public bool IsAlive(bool withChildren = true)
        {
            bool alive = false;
            ForEach(withChildren, ps => alive |= ps.m_Playing || ps.particleCount > 0);
            return alive;
        }

        public void Emit(int count)
        {
            float now = Time.time;
            for (int i = 0; i < count && particleCount < m_MaxParticles; i++) m_BirthTimes.Add(now);
        }

        /// <summary>
        /// The emit parameters are ignored here, so a particle gets no position or velocity; Unity
        /// applies the given velocity and position to each emitted particle.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => Emit(count);

        private void ForEach(bool withChildren, System.Action<ParticleSystem> action)
        {
            if (!withChildren) { action(this); return; }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) action(ps);
        }
    }
}
