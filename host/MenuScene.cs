// The "Menu" scene, the first one the game loads: the GameSession object with its components and the audio objects
// ([boot]), then the main menu (MenuScene.MainMenu.cs, [menus]).
public static partial class MenuScene {
  public static void Build() {
    BuildMainMenu();
  }

  static partial void BuildMainMenu();
}
