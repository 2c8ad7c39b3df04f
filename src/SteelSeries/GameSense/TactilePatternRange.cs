/*
 * Wraps an array of range tactile effects as an asset whose PatternType reports Range. Create
 * builds it through ScriptableObject.CreateInstance.
 */
using UnityEngine;

namespace SteelSeries.GameSense
{
    [CreateAssetMenu(fileName = "TactilePatternRange", menuName = "GameSense/Tactile Patterns/Range")]
    public class TactilePatternRange : AbstractTactilePattern
    {
        public TactileEffectRange[] pattern;

        public TactilePatternRange() : base() { }

        public override TactilePatternType PatternType()
        {
            return TactilePatternType.Range;
        }
        
        private static TactilePatternRange _new()
        {
            TactilePatternRange p = ScriptableObject.CreateInstance<TactilePatternRange>();
            return p;
        }
        /// <summary>
        /// Stores the caller's array itself, so later edits to it show up in the pattern, and a
        /// null array is stored as null.
        /// </summary>
        public static TactilePatternRange Create(TactileEffectRange[] effects)
        {
            TactilePatternRange p = TactilePatternRange._new();
            p.pattern = effects;
            return p;
        }
    }
}
