using System;

/// <summary>
/// The damage an attack deals. A value type, so a copy can be scaled for one hit without changing
/// the attack's own settings.
/// </summary>
[Serializable]
public struct DamageProperties {
    /// <summary>
    /// Damage to what is struck directly.
    /// </summary>
    public float impactDamage;
    /// <summary>
    /// Push given to what is struck directly.
    /// </summary>
    public float impactForce;
    /// <summary>
    /// Damage at the centre of the area; it falls off towards areaOfEffect.
    /// </summary>
    public float areaDamage;
    /// <summary>
    /// Push given to everything in the area, strongest at the centre.
    /// </summary>
    public float areaForce;
    /// <summary>
    /// Radius of the area. Zero means the attack has no area.
    /// </summary>
    public float areaOfEffect;
    public float stunPower;
    public float electrifyPower;
}
