// Stand-in for UnityEngine.ParticleSystem: the main module, particles and the renderer.
namespace UnityEngine
{
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

    public partial class ParticleSystem : Component
    {
        internal MinMaxGradient startColor = Color.white;
        internal bool useUnscaledTime;
        internal ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        internal int maxParticles = 1000;
        internal Particle[] particles = new Particle[0];
        public bool isPlaying { get; private set; } = true;

        public MainModule main => new MainModule(this);

        // A handle: setting a property on a copy still changes the system.
        public partial struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient startColor { get { return ps.startColor; } set { ps.startColor = value; } }
            public bool useUnscaledTime { get { return ps.useUnscaledTime; } set { ps.useUnscaledTime = value; } }
            public ParticleSystemScalingMode scalingMode { get { return ps.scalingMode; } set { ps.scalingMode = value; } }
            public int maxParticles { get { return ps.maxParticles; } set { ps.maxParticles = value; } }
        }

        public partial struct Particle
        {
            public Vector3 position;
            public Color32 startColor;
        }

        public partial struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public int particleCount => particles.Length;
        public int GetParticles(Particle[] into) { int n = System.Math.Min(into.Length, particles.Length); System.Array.Copy(particles, into, n); return n; }
        public void SetParticles(Particle[] from, int size) { particles = new Particle[size]; System.Array.Copy(from, particles, size); }
        public void Clear(bool withChildren = true) { particles = new Particle[0]; }
        public void Play(bool withChildren = true) { isPlaying = true; }
        public void Stop(bool withChildren = true) { isPlaying = false; }
    }

    public partial class ParticleSystemRenderer : Renderer { }
}
