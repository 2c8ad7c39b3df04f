/*
 * Declares an editor-creatable asset type that passes the fixed strings "tactile" and "one" to its
 * base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic Tactile Zone 1 (1/1)
    [CreateAssetMenu(fileName = "TactileZoneOne", menuName = "GameSense/Device - Zone/Tactile/Generic/One")]
    public class TactileZoneOne : AbstarctGenericTactile_Zone
    {
        public TactileZoneOne() : base("tactile", "one")
        {
        }
    }
}
