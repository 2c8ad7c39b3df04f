/// <summary>
/// A character's panel with a callout line to it in the world, headed by one of two texts as the
/// character is alive or dead.
/// </summary>
public class PlayerInfoUI : WorldInfoUI {
	public string headerTextAlive;
	public string headerTextDead;
}
