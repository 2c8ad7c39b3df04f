// Content of [players]: the user's character prefab, built from the character's class.
public static partial class Content {
  public static UserPlayer UserPrefab => Once<UserPlayer>("UserPrefab", () => null);
}
