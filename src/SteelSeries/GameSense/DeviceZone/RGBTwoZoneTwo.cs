/*
 * Declares an asset type, creatable from the editor's asset menu, that passes the fixed strings
 * "rgb-2-zone" and "two" to its base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic RGB 2 Zone 2 (2/2)
    [CreateAssetMenu(fileName = "RGBTwoZoneTwo", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB 2 Zones/Two")]
    public class RGBTwoZoneTwo : AbstractIlluminationDevice_StandardZone
    {
        public RGBTwoZoneTwo() : base("rgb-2-zone", "two")
        {
        }
    }
}
