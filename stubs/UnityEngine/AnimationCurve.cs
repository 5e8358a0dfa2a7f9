// Stand-in for the Unity engine: the AnimationCurve (Hermite keys, clamped outside its range).
namespace UnityEngine
{
    public class AnimationCurve
    {
        // One key: time, value and the slopes on its two sides.
        private struct Key
        {
            public float time;
            public float value;
            public float inTangent;
            public float outTangent;
        }

        private Key[] _keys = new Key[0];

        /// <summary>
        /// Only Linear builds a curve here, and a curve with no keys evaluates to 0; Unity's
        /// AnimationCurve also has public constructors, one taking keyframes, which this stub keeps
        /// internal.
        /// </summary>
        internal AnimationCurve()
        {
        }

        /// <summary>A straight line between two keys, each tangent being the line's slope.</summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve { _keys = new[] { new Key { time = timeStart, value = valueStart } } };
            }
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve
            {
                _keys = new[]
                {
                    new Key { time = timeStart, value = valueStart, inTangent = slope, outTangent = slope },
                    new Key { time = timeEnd, value = valueEnd, inTangent = slope, outTangent = slope },
                }
            };
        }

        public float Evaluate(float time)
        {
            Key[] k = _keys;
            if (k.Length == 0) return 0f;
            if (k.Length == 1 || time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (i < k.Length - 2 && time >= k[i + 1].time) i++;
            Key a = k[i];
            Key b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float t = (time - a.time) / dt;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }
}
