/*
 * Wraps an array of simple tactile effects as an asset whose PatternType reports Simple. Create
 * builds it through ScriptableObject.CreateInstance.
 */
using UnityEngine;

namespace SteelSeries.GameSense
{
    [CreateAssetMenu(fileName = "TactilePatternSimple", menuName = "GameSense/Tactile Patterns/Simple")]
    public class TactilePatternSimple : TactilePattern_Nonrecursive
    {
        public TactileEffectSimple[] pattern;

        public TactilePatternSimple() : base() { }

        public override TactilePatternType PatternType()
        {
            return TactilePatternType.Simple;
        }

        private static TactilePatternSimple _new()
        {
            TactilePatternSimple p = ScriptableObject.CreateInstance<TactilePatternSimple>();
            return p;
        }
        /// <summary>
        /// Stores the caller's array itself, so later edits to it show up in the pattern, and a
        /// null array is stored as null.
        /// </summary>
        public static TactilePatternSimple Create(TactileEffectSimple[] effects)
        {
            TactilePatternSimple p = TactilePatternSimple._new();
            p.pattern = effects;
            return p;
        }
    }
}
