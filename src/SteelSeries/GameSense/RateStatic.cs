/*
 * Creates single-value rate assets holding a frequency and a repeat limit, through
 * ScriptableObject.CreateInstance. FullSerializer handles this type with RateStaticConverter.
 */
using FullSerializer;
using System;
using UnityEngine;

namespace SteelSeries.GameSense
{
    [fsObject(Converter = typeof(RateStaticConverter))]
    [CreateAssetMenu(fileName = "RateStatic", menuName = "GameSense/Rate/Static")]
    public class RateStatic : AbstractRate
    {
        public uint frequency;
        public uint repeatLimit;

        public RateStatic() { }

        private static RateStatic _new()
        {
            RateStatic r = ScriptableObject.CreateInstance<RateStatic>();
            return r;
        }
        /// <summary>
        /// repeatLimit is 0 when omitted.
        /// </summary>
        public static RateStatic Create(uint frequency, uint repeatLimit = 0)
        {
            RateStatic r = RateStatic._new();
            r.frequency = frequency;
            r.repeatLimit = repeatLimit;
            return r;
        }
    }
}
