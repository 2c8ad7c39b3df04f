/*
 * Declares an asset type, creatable from the editor's asset menu, that passes the fixed strings
 * "rgb-3-zone" and "three" to its base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic RGB 3 Zone 3 (3/3)
    [CreateAssetMenu(fileName = "RGBThreeZoneThree", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB 3 Zones/Three")]
    public class RGBThreeZoneThree : AbstractIlluminationDevice_StandardZone
    {
        public RGBThreeZoneThree() : base("rgb-3-zone", "three")
        {
        }
    }
}
