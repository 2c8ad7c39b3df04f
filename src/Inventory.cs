/*
 * Four ammo pools, one Container per AmmoType. AddAmmo caps each pool at maxAmmo and UseAmmo never
 * takes more than is available. Cheat adds a fixed amount to every pool without the cap. The
 * dictionary built in Awake holds the same Container objects as the public fields, so changes show
 * up through both.
 */
using System.Collections.Generic;
using UnityEngine;

public class Inventory : MonoBehaviour {

  private Dictionary<AmmoType, Container> ammoContainers;
  public int maxAmmo = 200;

  public Container ammoBullet = new Container(0);
  public Container ammoShell = new Container(0);
  public Container ammoEnergy = new Container(0);
  public Container ammoExplosive = new Container(0);

  protected void Awake() {
    ammoContainers = new Dictionary<AmmoType, Container> {
      { AmmoType.Bullet, ammoBullet },
      { AmmoType.Shell, ammoShell },
      { AmmoType.Energy, ammoEnergy },
      { AmmoType.Explosive, ammoExplosive }
    };
  }

  /// <summary>
  /// Any AmmoType outside the four listed throws.
  /// </summary>
  private Container GetAmmoContainer(AmmoType ammoType) {
    switch(ammoType) {
    case AmmoType.Bullet: return ammoBullet;
    case AmmoType.Shell: return ammoShell;
    case AmmoType.Energy: return ammoEnergy;
    case AmmoType.Explosive: return ammoExplosive;
    default: throw new UnityException("Unknown ammo type: " + ammoType);
    }
  }

  public int UseAmmo(AmmoType type, int count) {
    Container container = GetAmmoContainer(type);
    return container.Use(count);
  }

  /// <summary>
  /// The gain is clipped to the space left. Holding 190 of 200 and adding 30 gains 10. A pool
  /// already above the cap, for example after Cheat, has free clamped to 0.
  /// </summary>
  public int AddAmmo(AmmoType type, int count) {
    Container container = GetAmmoContainer(type);

    int free = Mathf.Max(maxAmmo - container.Get(), 0);
    int gain = Mathf.Min(free, count);

    container.Add(gain);
    return gain;
  }

  public int GetAmmo(AmmoType type) {
    Container container = GetAmmoContainer(type);
    return container.Get();
  }

  /// <summary>
  /// Returns the live dictionary, which is null until Awake has run.
  /// </summary>
  public Dictionary<AmmoType, Container> GetAmmoContainers() {
    return ammoContainers;
  }

  public void Cheat() {
    foreach(Container container in ammoContainers.Values) {
      container.Add(1337);
    }
  }

  [System.Serializable]
  public class Container {

    public int available;

    public Container(int count) {
      available = count;
    }

    /// <summary>
    /// Returns the amount actually taken. Asking for 10 with 4 available returns 4 and leaves 0.
    /// </summary>
    public int Use(int count) {
      int used = Mathf.Min(count, available);
      available -= used;
      return used;
    }

    public void Add(int count) {
      available += count;
    }

    public int Get() {
      return available;
    }

  }

}
