// Stand-in for the Unity engine (UnityEngine): Animator (the last played or triggered state kept, no animation), AnimationClip, AnimationCurve, Keyframe.
using System;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [NonSerialized] string _state = "";
        [NonSerialized] float _normalizedTime;

        public bool isInitialized { get { return isActiveAndEnabled; } }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            _state = stateName ?? "";
            _normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        /// <summary>
        /// The trigger name is played at once as a state name, while Unity sets a trigger parameter
        /// that only the controller's transitions act on.
        /// </summary>
        public void SetTrigger(string name) { Play(name); }
        /// <summary>
        /// The body is empty here, since no trigger is stored that could be reset.
        /// </summary>
        public void ResetTrigger(string name) { }

        /// <summary>
        /// The layer index is ignored, and the normalized time stays at what Play set, while in
        /// Unity it advances as the state plays.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(_state, _normalizedTime); }
    }

    public struct AnimatorStateInfo
    {
        readonly string _name;
        readonly float _normalizedTime;

        internal AnimatorStateInfo(string name, float normalizedTime) { _name = name; _normalizedTime = normalizedTime; }

        public float normalizedTime { get { return _normalizedTime; } }
        public bool IsName(string name) { return _name != null && (name == _name || name == "Base Layer." + _name); }
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] _keys;

        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])_keys.Clone(); }
            set
            {
                _keys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0];
                Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
            }
        }
        public int length { get { return _keys.Length; } }

        public float Evaluate(float time)
        {
            int n = _keys.Length;
            if (n == 0) return 0f;
            if (n == 1 || time <= _keys[0].time) return _keys[0].value;
            if (time >= _keys[n - 1].time) return _keys[n - 1].value;
            int i = 1;
            while (_keys[i].time < time) i++;
            Keyframe a = _keys[i - 1], b = _keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
                 + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
    }
}
