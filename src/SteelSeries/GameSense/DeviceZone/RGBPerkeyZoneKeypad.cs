/*
 * Declares an asset type, creatable from the editor's asset menu, that passes the fixed string
 * "keypad" to its RGBPerkey base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic Keypad Zone
    [CreateAssetMenu(fileName = "RGBPerkeyZoneKeypad", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB Perkey Zone/Keypad")]
    public class RGBPerkeyZoneKeypad : RGBPerkey
    {
        public RGBPerkeyZoneKeypad() : base("keypad")
        {
        }
    }
}
