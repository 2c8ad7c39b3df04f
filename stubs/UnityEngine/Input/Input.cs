// Stand-in for UnityEngine.Input (Unity engine, not available here): reads the state InputState latched at the
// start of the frame. Keys by KeyCode (JoystickButtonN is button N of any joystick), mouse buttons as
// Mouse0..Mouse6, the default buttons Submit and Cancel, the axes Horizontal and Vertical (arrows and WASD),
// Mouse X, Mouse Y and Mouse ScrollWheel (this frame's movement at Unity's default sensitivity 0.1), and any
// other axis (joystick axes) by the value the host set. GetAxis gives the raw value, without smoothing.
using System;

namespace UnityEngine {
  public static class Input {
    public static Vector3 mousePosition => InputState.mousePosition;
    public static string inputString => InputState.inputString;

    public static bool GetKey(KeyCode key) { return Read(InputState.now, key); }
    public static bool GetKeyDown(KeyCode key) { return Read(InputState.now, key) && !Read(InputState.before, key); }
    public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
    public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
    public static bool GetButton(string name) { return Button(name, InputState.now); }
    public static bool GetButtonDown(string name) { return Button(name, InputState.now) && !Button(name, InputState.before); }
    public static string[] GetJoystickNames() { return (string[])InputState.joysticks.Clone(); }
    public static float GetAxis(string name) { return GetAxisRaw(name); }

    public static float GetAxisRaw(string name) {
      InputState.axes.TryGetValue(name, out float set);
      bool[] s = InputState.now;
      switch (name) {
        case "Horizontal": return Mathf.Clamp(set + Pair(s, KeyCode.RightArrow, KeyCode.D) - Pair(s, KeyCode.LeftArrow, KeyCode.A), -1, 1);
        case "Vertical": return Mathf.Clamp(set + Pair(s, KeyCode.UpArrow, KeyCode.W) - Pair(s, KeyCode.DownArrow, KeyCode.S), -1, 1);
        case "Mouse X": return set + InputState.mouseDelta.x * 0.1f;
        case "Mouse Y": return set + InputState.mouseDelta.y * 0.1f;
        case "Mouse ScrollWheel": return set + InputState.scrollDelta * 0.1f;
        default: return set;
      }
    }

    static float Pair(bool[] s, KeyCode a, KeyCode b) { return Read(s, a) || Read(s, b) ? 1 : 0; }

    static bool Button(string name, bool[] s) {
      switch (name) {
        case "Submit": return Read(s, KeyCode.Return) || Read(s, KeyCode.KeypadEnter) || Read(s, KeyCode.JoystickButton0);
        case "Cancel": return Read(s, KeyCode.Escape) || Read(s, KeyCode.JoystickButton1);
        default: throw new ArgumentException("Input Button " + name + " is not setup.");
      }
    }

    static bool Read(bool[] s, KeyCode key) {
      int i = (int)key;
      if (i < 0 || i >= InputState.KeyCount) return false;
      if (i < (int)KeyCode.JoystickButton0 || i >= (int)KeyCode.Joystick1Button0) return s[i];
      for (int j = i; j < InputState.KeyCount; j += 20) if (s[j]) return true;
      return false;
    }
  }
}
