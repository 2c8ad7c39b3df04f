/*
 * Declares an asset type, creatable from the editor's asset menu, that passes the fixed string
 * "main-keyboard" to its RGBPerkey base constructor.
 */
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone
{
    // Generic Main Keyboard Zone
    [CreateAssetMenu(fileName = "RGBPerkeyZoneMainKeyboard", menuName = "GameSense/Device - Zone/Illumination/Generic/RGB Perkey Zone/Main Keyboard")]
    public class RGBPerkeyZoneMainKeyboard : RGBPerkey
    {
        public RGBPerkeyZoneMainKeyboard() : base("main-keyboard")
        {
        }
    }
}
