/*
 * Declares an asset type, creatable from the editor's asset menu, that passes the fixed string
 * "nav-cluster" to its RGBPerkey base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Genaric Nav Cluster Zone
    [CreateAssetMenu(fileName = "RGBPerkeyZoneNavCluster", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB Perkey Zone/Navigation Cluster")]
    public class RGBPerkeyZoneNavCluster : RGBPerkey
    {
        public RGBPerkeyZoneNavCluster() : base("nav-cluster")
        {
        }
    }
}
