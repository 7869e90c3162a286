// Stand-in for UnityEngine.ParticleSystem: the main module, particles and the renderer.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemScalingMode { Hierarchy, Local }

    public partial class ParticleSystem : Component
    {
        internal MinMaxGradient startColor = Color.white;
        internal bool useUnscaledTime;
        internal ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        internal int maxParticles = 1000;
        internal float startLifetime = 5f;
        internal Particle[] particles = new Particle[0];
        private float clock = -1f, due;
        public bool isPlaying { get; private set; } = true;

        public MainModule main => new MainModule(this);

        // A handle: setting a property on a copy still changes the system.
        public partial struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient startColor { get { return ps.startColor; } set { ps.startColor = value; } }
            public bool useUnscaledTime { get { return ps.useUnscaledTime; } set { ps.Simulate(); ps.useUnscaledTime = value; ps.clock = ps.Now; } }
            public ParticleSystemScalingMode scalingMode { get { return ps.scalingMode; } set { ps.scalingMode = value; } }
            public int maxParticles { get { return ps.maxParticles; } set { ps.maxParticles = value; } }
            public float startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
        }

        public partial struct Particle
        {
            public Vector3 position;
            public Color32 startColor;
            public float remainingLifetime;
        }

        public partial struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        private float Now => useUnscaledTime ? Time.unscaledTime : Time.time;

        // Catches up to now: while playing in an active object, particles age and die after startLifetime,
        // and new ones come in the start colour, maxParticles every lifetime.
        private void Simulate()
        {
            float now = Now, dt = clock < 0f ? 0f : now - clock;
            clock = now;
            if (!isPlaying || dt <= 0f || !gameObject.activeInHierarchy) return;
            var alive = new List<Particle>();
            foreach (Particle p in particles)
            {
                Particle q = p;
                q.remainingLifetime -= dt;
                if (q.remainingLifetime > 0f) alive.Add(q);
            }
            // Emission here always adds maxParticles per startLifetime. Unity instead takes its
            // rate from the emission module (10 per second by default) and caps the count at
            // maxParticles. With maxParticles 1000 and startLifetime 5, this stub emits 200 a
            // second.
            due += dt * maxParticles / Mathf.Max(0.01f, startLifetime);
            for (; due >= 1f && alive.Count < maxParticles; due -= 1f)
                alive.Add(new Particle { position = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), 0f), startColor = startColor.color, remainingLifetime = startLifetime });
            due %= 1f;
            particles = alive.ToArray();
        }

        public int particleCount { get { Simulate(); return particles.Length; } }
        public int GetParticles(Particle[] into) { Simulate(); int n = System.Math.Min(into.Length, particles.Length); System.Array.Copy(particles, into, n); return n; }
        public void SetParticles(Particle[] from, int size) { Simulate(); particles = new Particle[size]; System.Array.Copy(from, particles, size); }
        /// <summary>
        /// withChildren is ignored in this stub, in Clear as in Play. Unity also clears or plays
        /// the child particle systems when it is true.
        /// </summary>
        public void Clear(bool withChildren = true) { particles = new Particle[0]; clock = Now; due = 0f; }
        public void Play(bool withChildren = true) { if (!isPlaying) clock = Now; isPlaying = true; }
    }

    public partial class ParticleSystemRenderer : Renderer { }
}
