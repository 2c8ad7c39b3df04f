// Content of [weapons] and [items]: weapon, armor and shield items, pickups and crates, mutations.
public static partial class Content {
  public static HeldItem[] Weapons => Once("Weapons", () => new HeldItem[0]);
  public static ArmorItem[] Armors => Once("Armors", () => new ArmorItem[0]);
  public static MutationSetup[] Mutations => Once("Mutations", () => new MutationSetup[0]);
}
