// Stand-in for the SteelSeries GameSense SDK's device-zone base types (SteelSeries SDK, not available here): each
// zone asset names the GameSense device type and the zone on it that an event lights or vibrates.
using UnityEngine;

namespace SteelSeries.GameSense.DeviceZone {
  public abstract class AbstractDevice_Zone : ScriptableObject {
    public string device;
    public string zone;

    protected AbstractDevice_Zone(string device, string zone) {
      this.device = device;
      this.zone = zone;
    }
  }

  public abstract class AbstractIlluminationDevice_Zone : AbstractDevice_Zone {
    protected AbstractIlluminationDevice_Zone(string device, string zone) : base(device, zone) { }
  }

  /// <summary>A zone of a generic RGB device with a fixed number of zones.</summary>
  public abstract class AbstractIlluminationDevice_StandardZone : AbstractIlluminationDevice_Zone {
    protected AbstractIlluminationDevice_StandardZone(string device, string zone) : base(device, zone) { }
  }

  /// <summary>A named key group of a per-key RGB keyboard.</summary>
  public abstract class RGBPerkey : AbstractIlluminationDevice_Zone {
    protected RGBPerkey(string zone) : base("rgb-per-key-zones", zone) { }
  }

  public abstract class AbstractTactileDevice_Zone : AbstractDevice_Zone {
    protected AbstractTactileDevice_Zone(string device, string zone) : base(device, zone) { }
  }

  /// <summary>A zone of a generic tactile device (spelling as in the SDK).</summary>
  public abstract class AbstarctGenericTactile_Zone : AbstractTactileDevice_Zone {
    protected AbstarctGenericTactile_Zone(string device, string zone) : base(device, zone) { }
  }
}
