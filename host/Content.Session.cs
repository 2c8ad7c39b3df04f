// Content of [session]: the PlaySession prefab, the areas and their difficulty setups.
public static partial class Content {
  public static PlaySession PlaySessionPrefab => Once<PlaySession>("PlaySession", () => null);
  public static AreaInfo[] Areas => Once("Areas", () => new AreaInfo[0]);
}
