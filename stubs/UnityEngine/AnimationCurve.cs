// Stand-in for the Unity engine, the host of this code: it is not the engine. A curve of keys,
// evaluated by cubic Hermite interpolation between them and clamped outside them.
namespace UnityEngine
{
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys { get; set; }

        /// <summary>From (timeStart, valueStart) to (timeEnd, valueEnd) with flat tangents.</summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart, 0, 0), new Keyframe(timeEnd, valueEnd, 0, 0));

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, slope, slope), new Keyframe(timeEnd, valueEnd, slope, slope));
        }

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            if (time >= keys[keys.Length - 1].time)
                return keys[keys.Length - 1].value;
            int i = 1;
            while (keys[i].time < time)
                i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float span = b.time - a.time, t = (time - a.time) / span, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * span * a.outTangent +
                   (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * span * b.inTangent;
        }
    }
}
