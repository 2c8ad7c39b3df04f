using UnityEngine;

/// <summary>
/// Marker attribute placed on JoystickSetup.axisAliases; it carries no data.
/// </summary>
public class AxisAliasAttribute : PropertyAttribute {
}
