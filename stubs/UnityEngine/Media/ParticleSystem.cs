// Stand-in for the Unity engine (UnityEngine): ParticleSystem with its main and emission modules; values kept, no particles simulated.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [SerializeField] internal float m_RateOverTime = 10f;
        [SerializeField] internal int m_MaxParticles = 1000;
        [System.NonSerialized] bool _playing;

        public bool isPlaying { get { return _playing; } }

        /// <summary>
        /// isPlaying stays true until Stop, where Unity also clears it once a non-looping system
        /// has finished.
        /// </summary>
        public void Play() { _playing = true; }
        public void Stop() { _playing = false; }
        public void Clear() { }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public int maxParticles { get { return _ps.m_MaxParticles; } set { _ps.m_MaxParticles = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public float rateOverTimeMultiplier { get { return _ps.m_RateOverTime; } set { _ps.m_RateOverTime = value; } }
        }
    }
}
