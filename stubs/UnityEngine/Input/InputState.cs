// Stand-in for the input devices Unity reads (Unity engine, not available here): the host and tests press keys
// and mouse buttons, move the mouse, scroll, type, set axes and connect joysticks here; Input sees the keys, the
// mouse, the scroll and the text as latched at the start of the next frame, so a press and release between two
// frames (a tap) is still down for one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine {
  public static class InputState {
    internal const int KeyCount = (int)KeyCode.Joystick8Button19 + 1;
    static readonly bool[] held = new bool[KeyCount], pressed = new bool[KeyCount];
    internal static readonly bool[] now = new bool[KeyCount], before = new bool[KeyCount];
    internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
    static Vector3 mouse;
    static float scroll;
    static string typed = "";
    internal static Vector3 mousePosition, mouseDelta;
    internal static float scrollDelta;
    internal static string inputString = "";
    internal static string[] joysticks = new string[0];

    static InputState() {
      PlayerLoop.frameStarted += Latch;
      PlayerLoop.reset += Clear;
    }

    public static void SetKey(KeyCode key, bool down) {
      held[(int)key] = down;
      if (down) pressed[(int)key] = true;
    }

    public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }
    public static void SetAxis(string name, float value) { axes[name] = value; }
    public static void MoveMouse(Vector2 position) { mouse = position; }
    public static void Scroll(float notches) { scroll += notches; }
    public static void TypeText(string text) { typed += text; }
    public static void SetJoysticks(string[] names) { joysticks = (string[])names.Clone(); }

    static void Latch() {
      for (int i = 0; i < KeyCount; i++) {
        before[i] = now[i];
        now[i] = held[i] || pressed[i];
        pressed[i] = false;
      }
      mouseDelta = mouse - mousePosition;
      mousePosition = mouse;
      scrollDelta = scroll;
      scroll = 0;
      inputString = typed;
      typed = "";
    }

    static void Clear() {
      foreach (bool[] keys in new[] { held, pressed, now, before }) Array.Clear(keys);
      axes.Clear();
      mouse = mousePosition = mouseDelta = Vector3.zero;
      scroll = scrollDelta = 0;
      typed = inputString = "";
      joysticks = new string[0];
    }
  }
}
