/*
 * Declares an asset type, creatable from the editor's asset menu, that passes the fixed strings
 * "rgb-3-zone" and "two" to its base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic RGB 3 Zone 2 (2/3)
    [CreateAssetMenu(fileName = "RGBThreeZoneTwo", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB 3 Zones/Two")]
    public class RGBThreeZoneTwo : AbstractIlluminationDevice_StandardZone
    {
        public RGBThreeZoneTwo() : base("rgb-3-zone", "two")
        {
        }
    }
}
