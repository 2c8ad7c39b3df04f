/*
 * Declares an editor-creatable asset type that passes the fixed string "z-row" to its RGBPerkey
 * base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic Row Z Zone
    [CreateAssetMenu(fileName = "RGBPerkeyZoneRowZ", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB Perkey Zone/Row Z")]
    public class RGBPerkeyZoneRowZ : RGBPerkey
    {
        public RGBPerkeyZoneRowZ() : base("z-row")
        {
        }
    }
}
