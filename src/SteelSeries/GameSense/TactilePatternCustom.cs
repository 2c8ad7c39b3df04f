/*
 * Wraps an array of custom tactile effects as an asset whose PatternType reports Custom. Create
 * builds it through ScriptableObject.CreateInstance.
 */
using UnityEngine;

namespace SteelSeries.GameSense
{
    [CreateAssetMenu(fileName = "TactilePatternCustom", menuName = "GameSense/Tactile Patterns/Custom")]
    public class TactilePatternCustom : TactilePattern_Nonrecursive
    {
        public TactileEffectCustom[] pattern;

        public TactilePatternCustom() : base() { }

        public override TactilePatternType PatternType()
        {
            return TactilePatternType.Custom;
        }

        private static TactilePatternCustom _new()
        {
            TactilePatternCustom p = ScriptableObject.CreateInstance<TactilePatternCustom>();
            return p;
        }
        /// <summary>
        /// Stores the caller's array itself, so later edits to it show up in the pattern, and a
        /// null array is stored as null.
        /// </summary>
        public static TactilePatternCustom Create(TactileEffectCustom[] effects)
        {
            TactilePatternCustom p = TactilePatternCustom._new();
            p.pattern = effects;
            return p;
        }
    }
}
