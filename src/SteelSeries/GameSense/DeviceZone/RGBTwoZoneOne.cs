/*
 * Declares an asset type, creatable from the editor's asset menu, that passes the fixed strings
 * "rgb-2-zone" and "one" to its base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic RGB 2 Zone 1 (1/2)
    [CreateAssetMenu(fileName = "RGBTwoZoneOne", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB 2 Zones/One")]
    public class RGBTwoZoneOne : AbstractIlluminationDevice_StandardZone
    {
        public RGBTwoZoneOne() : base("rgb-2-zone", "one")
        {
        }
    }
}
