// Plain stand-in for the Unity engine's AnimationCurve and Keyframe: straight lines between keys, held flat outside them.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        readonly Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(_keys, (p, q) => p.time.CompareTo(q.time));
        }

        public float Evaluate(float time)
        {
            if (_keys.Length == 0) return 0f;
            if (time <= _keys[0].time) return _keys[0].value;
            Keyframe last = _keys[_keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (_keys[i].time < time) i++;
            Keyframe a = _keys[i - 1], b = _keys[i];
            float span = b.time - a.time;
            // This stub draws a straight line between keys: keys (0,0) and (1,1) give 0.25 at time
            // 0.25. Unity's keys from new Keyframe(t, v) have flat tangents and give 0.15625
            // there.
            return span <= 0f ? b.value : a.value + (b.value - a.value) * ((time - a.time) / span);
        }
    }
}
