// Stand-in for the Unity engine (UnityEngine): Time, the simulated clock the host steps.
namespace UnityEngine
{
    public static class Time
    {
        internal static double _time, _unscaled, _delta, _unscaledDelta;
        internal static bool _inFixed;
        static float _timeScale = 1f;

        /// <summary>
        /// Unlike Unity, this does not switch to the fixed-step time inside FixedUpdate.
        /// </summary>
        public static float time { get { return (float)_time; } }
        /// <summary>
        /// Sum of stepped frame times, not the wall clock Unity reads.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)_unscaled; } }
        public static float deltaTime { get { return _inFixed ? fixedDeltaTime : (float)_delta; } }
        public static float unscaledDeltaTime { get { return (float)_unscaledDelta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = value < 0 ? 0 : value; }
        }

        internal static void Reset()
        {
            _time = _unscaled = _delta = _unscaledDelta = 0;
            _inFixed = false;
            _timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }

        internal static void Advance(double dt)
        {
            frameCount++;
            _unscaledDelta = dt;
            _unscaled += dt;
            _delta = dt * _timeScale;
            _time += _delta;
        }
    }
}
