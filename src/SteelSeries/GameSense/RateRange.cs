/*
 * Builds GameSense rate assets that hold parallel arrays of frequency and repeat-limit ranges.
 * Every factory goes through _new, which uses ScriptableObject.CreateInstance, and FullSerializer
 * uses RateRangeConverter for this type.
 */
using UnityEngine;

namespace SteelSeries.GameSense
{
    [FullSerializer.fsObject(Converter = typeof(RateRangeConverter))]
    [CreateAssetMenu(fileName = "RateRanges", menuName = "GameSense/Rate/Ranges")]
    public class RateRange : AbstractRate
    {
        public Frequency[] frequency;
        public RepeatLimit[] repeatLimit;

        public RateRange() { }


        private static RateRange _new()
        {
            RateRange r = ScriptableObject.CreateInstance<RateRange>();
            return r;
        }
        /// <summary>
        /// Allocates both arrays with the same length, so index i in one lines up with index i in
        /// the other.
        /// </summary>
        private static RateRange Create(uint size)
        {
            RateRange r = _new();
            r.frequency = new Frequency[size];
            r.repeatLimit = new RepeatLimit[size];
            return r;
        }
        /// <summary>
        /// repeatLimit may be left null, and both arrays are stored as given, not copied.
        /// </summary>
        public static RateRange Create(Frequency[] frequency, RepeatLimit[] repeatLimit = null)
        {
            RateRange r = RateRange._new();
            r.frequency = frequency;
            r.repeatLimit = repeatLimit;
            return r;
        }

        public RateRange Clone()
        {
            // Passes the existing arrays along, so the clone shares them with this instance and
            // element edits show up in both.
            return Create(this.frequency, this.repeatLimit);
        }

        public static RateRange Create(FreqRepeatLimitPair[] pairs)
        {
            // For three pairs, both arrays get length 3, and index 1 of each receives the second
            // pair's low and high bounds.
            RateRange r = Create((uint)pairs.Length);
            uint i = 0;
            foreach (FreqRepeatLimitPair pair in pairs)
            {
                r.frequency[i].low = pair.low;
                r.frequency[i].high = pair.high;
                r.frequency[i].frequency = pair.frequency;

                r.repeatLimit[i].low = pair.low;
                r.repeatLimit[i].high = pair.high;
                r.repeatLimit[i].repeatLimit = pair.repeatLimit;

                ++i;
            }
            return r;
        }
    }
}
