/*
 * Declares an asset type, creatable from the editor's asset menu, that passes the fixed strings
 * "rgb-3-zone" and "one" to its base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic RGB 3 Zone 1 (1/3)
    [CreateAssetMenu(fileName = "RGBThreeZoneOne", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB 3 Zones/One")]
    public class RGBThreeZoneOne : AbstractIlluminationDevice_StandardZone
    {
        public RGBThreeZoneOne() : base("rgb-3-zone", "one")
        {
        }
    }
}
