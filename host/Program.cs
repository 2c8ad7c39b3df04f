// The start (see DESIGN.md "The start: host/"): does Unity's part of starting the game and no more. Sets the data
// folder and screen, registers the scenes, loads the first one, then reads commands from standard input, one a
// line, to run frames, give input and print the screen. Everything the game logs goes to standard output.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program {
  /// <summary>
  /// The verbatim string is printed as is by the help command, so its line breaks and spacing are
  /// the output.
  /// </summary>
  const string Usage = @"commands:
 run N                     run N frames
 key NAME down|up|tap      press, release or tap a key by KeyCode name (key Space tap)
 mouse BUTTON down|up|tap  press, release or tap mouse button 0, 1 or 2
 move X Y                  move the mouse to screen position X Y
 scroll N                  turn the mouse wheel N notches
 axis NAME VALUE           set an axis (axis Joystick1 X -1)
 type TEXT                 type text
 joystick NAME...          connect joysticks (quote names with spaces); alone: disconnect all
 click OBJECTNAME          click the active UI object of that name
 point OBJECTNAME          move the pointer onto the active UI object of that name
 select OBJECTNAME         select the active UI object of that name
 slide OBJECTNAME VALUE    drag the active slider of that name to VALUE (slide Master Volume 0.5)
 screen                    print the open dialogs, the active texts, input fields, toggles and sliders, and
                           where on the screen the users, enemies and pickups in view stand
 help                      print this
 quit                      quit (so does the end of input)";

  /// <summary>
  /// Exit codes are 2 when the data folder is missing or looks like an option, and 0 otherwise.
  /// </summary>
  static int Main(string[] args) {
    if (args.Length < 1 || args[0].StartsWith("-")) {
      Console.Error.WriteLine("usage: dotnet run --project host -- <data folder> [--scene NAME] [+DeleteData]");
      return 2;
    }
    int at = Array.IndexOf(args, "--scene");
    // at > 0 never matches index 0, where the data folder goes. If --scene is the last argument,
    // with no name after it, the scene falls back to "Menu".
    string scene = at > 0 && at + 1 < args.Length ? args[at + 1] : "Menu";
    // CreateDirectory creates the folder if it is missing and returns the existing one otherwise,
    // so the persistent data path is always a full path.
    Application.persistentDataPath = Directory.CreateDirectory(args[0]).FullName;
    Screen.SetResolution(1920, 1080, true);
    Scenes.Register();
    if (SceneManager.IsRegistered(scene)) SceneManager.LoadScene(scene);
    else Console.WriteLine("no scene named " + scene + " is registered; type help for the commands");

    string line;
    // quitRequested is checked before every read, so after a quit command no further line is read.
    // End of input also ends the loop.
    while (!Application.quitRequested && (line = Console.ReadLine()) != null) {
      line = line.Trim();
      // Blank lines and lines starting with # are skipped, allowing commented command scripts.
      if (line == "" || line.StartsWith("#")) continue;
      try {
        Do(line);
      } catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) {
        Console.WriteLine("bad command: " + line + " (" + e.Message + "); type help");
      }
    }
    // When input simply ends, Quit is called once here.
    if (!Application.quitRequested) Application.Quit();
    return 0;
  }

  static void Do(string line) {
    // w holds the words with runs of spaces collapsed. rest is everything after the command word
    // with its inner spaces kept, so "slide Master Volume 0.5" gives rest "Master Volume 0.5".
    string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    string rest = line.Substring(w[0].Length).Trim();
    switch (w[0]) {
      case "run":
        PlayerLoop.RunFrames(int.Parse(w[1]));
        break;
      case "key":
        Press(w, b => InputState.SetKey(Enum.Parse<KeyCode>(w[1], true), b));
        break;
      case "mouse":
        Press(w, b => InputState.SetMouseButton(int.Parse(w[1]), b));
        break;
      case "move":
        InputState.MoveMouse(new Vector2(Number(w[1]), Number(w[2])));
        break;
      case "scroll":
        InputState.Scroll(Number(w[1]));
        break;
      case "axis":
        // The axis name is all of rest before its last space: "axis Joystick1 X -1" gives name
        // "Joystick1 X" and value -1. With no space, Substring(0, -1) throws
        // ArgumentOutOfRangeException, which is an ArgumentException and so is reported as a bad
        // command.
        InputState.SetAxis(rest.Substring(0, rest.LastIndexOf(' ')), Number(w[w.Length - 1]));
        break;
      case "type":
        InputState.TypeText(rest);
        break;
      case "joystick":
        // The first group matches a quoted name with its quotes removed, and otherwise a bare
        // word. So 'joystick "Pad One" X' gives ["Pad One", "X"], and an empty rest gives an empty
        // array.
        InputState.SetJoysticks(Regex.Matches(rest, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray());
        break;
      case "click":
      case "point":
      case "select":
        // GameObject.Find returns only active objects, which is why the messages say "active".
        GameObject target = GameObject.Find(rest);
        if (target == null) { Console.WriteLine("no active object named " + rest); break; }
        // The command word picks the interaction, and a false result is reported rather than
        // treated as an error.
        if (!(w[0] == "click" ? UIInteraction.Click(target) : w[0] == "point" ? UIInteraction.Point(target) : UIInteraction.Select(target)))
          Console.WriteLine(w[0] + " did nothing on " + rest);
        break;
      case "slide":
        // As with axis, the slider's name is everything before the last space and the value is the
        // last word.
        string slider = rest.Substring(0, rest.LastIndexOf(' '));
        GameObject dragged = GameObject.Find(slider);
        if (dragged == null) Console.WriteLine("no active object named " + slider);
        else if (!UIInteraction.Drag(dragged, Number(w[w.Length - 1]))) Console.WriteLine("slide did nothing on " + slider);
        break;
      case "screen":
        PrintScreen();
        break;
      case "help":
        Console.WriteLine(Usage);
        break;
      case "quit":
        Application.Quit();
        break;
      default:
        Console.WriteLine("unknown command: " + w[0] + "; type help");
        break;
    }
  }

  static void Press(string[] w, Action<bool> set) {
    // A missing third word throws IndexOutOfRangeException, and an unknown one throws
    // FormatException; both are reported by Main. "tap" presses and releases within the same call,
    // with no frame run in between.
    switch (w[2]) {
      case "down": set(true); break;
      case "up": set(false); break;
      case "tap": set(true); set(false); break;
      default: throw new FormatException("expected down, up or tap");
    }
  }

  /// <summary>
  /// The invariant culture makes "0.5" parse the same whatever the machine's locale.
  /// </summary>
  static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

  /// <summary>
  /// Output order is dialogs, texts, fields, toggles, sliders, then people and pickups. Newlines in
  /// text are escaped so each item stays on one output line.
  /// </summary>
  static void PrintScreen() {
    foreach (DialogUI d in UnityEngine.Object.FindObjectsOfType<DialogUI>())
      if (d.gameObject.activeInHierarchy) Console.WriteLine("dialog " + d.gameObject.name + " (" + d.GetType().Name + ")");
    foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
      if (t.isActiveAndEnabled) Console.WriteLine("text " + t.gameObject.name + ": " + t.text.Replace("\n", "\\n"));
    foreach (InputField f in UnityEngine.Object.FindObjectsOfType<InputField>())
      if (f.isActiveAndEnabled) Console.WriteLine("field " + f.gameObject.name + ": " + f.text.Replace("\n", "\\n"));
    foreach (Toggle t in UnityEngine.Object.FindObjectsOfType<Toggle>())
      if (t.isActiveAndEnabled) Console.WriteLine("toggle " + t.gameObject.name + ": " + (t.isOn ? "on" : "off"));
    foreach (Slider s in UnityEngine.Object.FindObjectsOfType<Slider>())
      if (s.isActiveAndEnabled) Console.WriteLine("slider " + s.gameObject.name + ": " + s.value.ToString(CultureInfo.InvariantCulture));
    // What the players would see of the area: the camera draws nothing here, so this tells where to aim and go.
    Camera camera = Camera.main;
    // Without a camera tagged MainCamera, only the UI part is printed.
    if (camera == null) return;
    foreach (Component c in UnityEngine.Object.FindObjectsOfType<Player>().Cast<Component>().Concat(UnityEngine.Object.FindObjectsOfType<Pickup>())) {
      Vector3 at = camera.WorldToScreenPoint(c.transform.position);
      // Objects are skipped if inactive, behind the camera (z < 0), or outside the screen
      // rectangle. Screen coordinates start at the bottom left, so at 1920x1080 a point at x 1921
      // is skipped.
      if (!c.gameObject.activeInHierarchy || at.z < 0 || at.x < 0 || at.y < 0 || at.x > Screen.width || at.y > Screen.height) continue;
      // UserPlayer is tested before Player. Only Player and Pickup objects are collected, so any
      // UserPlayer here is also a Player and would otherwise print as an enemy.
      string what = c is UserPlayer ? "user" : c is Player ? "enemy" : "pickup";
      // Health is rounded up, so 0.2 prints as 1 and only zero or less prints 0.
      string health = c is Player p ? " health " + Mathf.CeilToInt(p.destructible.GetHealthValue()) : "";
      Console.WriteLine(what + " " + c.gameObject.name + " at " + Mathf.RoundToInt(at.x) + " " + Mathf.RoundToInt(at.y) + health);
    }
  }
}
