/*
 * Declares an asset type, creatable from the editor's asset menu, that passes the fixed string
 * "number-keys" to its RGBPerkey base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic Number Keys Zone
    [CreateAssetMenu(fileName = "RGBPerkeyZoneNumberKeys", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB Perkey Zone/Number Keys")]
    public class RGBPerkeyZoneNumberKeys : RGBPerkey
    {
        public RGBPerkeyZoneNumberKeys() : base("number-keys")
        {
        }
    }
}
