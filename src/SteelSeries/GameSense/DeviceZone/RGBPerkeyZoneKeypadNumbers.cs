/*
 * Declares an asset type, creatable from the editor's asset menu, that passes the fixed string
 * "keypad-nums" to its RGBPerkey base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic Keypad Numbers Zone
    [CreateAssetMenu(fileName = "RGBPerkeyZoneKeypadNumbers", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB Perkey Zone/Keypad Numbers")]
    public class RGBPerkeyZoneKeypadNumbers : RGBPerkey
    {
        public RGBPerkeyZoneKeypadNumbers() : base("keypad-nums")
        {
        }
    }
}
