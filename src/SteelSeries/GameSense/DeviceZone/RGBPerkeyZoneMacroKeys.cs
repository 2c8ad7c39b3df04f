/*
 * Declares an asset type, creatable from the editor's asset menu, that passes the fixed string
 * "macro-keys" to its RGBPerkey base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic Macro Keys Zone
    [CreateAssetMenu(fileName = "RGBPerkeyZoneMacroKeys", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB Perkey Zone/Macro Keys")]
    public class RGBPerkeyZoneMacroKeys : RGBPerkey
    {
        public RGBPerkeyZoneMacroKeys() : base("macro-keys")
        {
        }
    }
}
