/*
 * Declares an editor-creatable asset type that passes the fixed string "a-row" to its RGBPerkey
 * base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic Row A Zone
    [CreateAssetMenu(fileName = "RGBPerkeyZoneRowA", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB Perkey Zone/Row A")]
    public class RGBPerkeyZoneRowA : RGBPerkey
    {
        public RGBPerkeyZoneRowA() : base("a-row")
        {
        }
    }
}
