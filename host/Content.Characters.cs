// Content of [menus]: the playable characters (CharacterClassSetup), their profiles and portraits.
public static partial class Content {
  public static CharacterClassSetup[] Characters => Once("Characters", () => new CharacterClassSetup[0]);
}
