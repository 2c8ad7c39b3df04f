/*
 * Declares an editor-creatable asset type that passes the fixed string "q-row" to its RGBPerkey
 * base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic Row Q Zone
    [CreateAssetMenu(fileName = "RGBPerkeyZoneRowQ", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB Perkey Zone/Row Q")]
    public class RGBPerkeyZoneRowQ : RGBPerkey
    {
        public RGBPerkeyZoneRowQ() : base("q-row")
        {
        }
    }
}
