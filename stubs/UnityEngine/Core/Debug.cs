// Stand-in for UnityEngine.Debug and UnityException (Unity engine, not available here): each log call writes a line to
// standard output.
using System;

namespace UnityEngine {

  public static partial class Debug {
    /// <summary>Not a Unity member: counts the errors and exceptions logged, for the host and the tests.</summary>
    public static int errorCount { get; private set; }

    public static event Action<string> logged;

    static void Write(string kind, object message, Object context) {
      var line = kind + (message == null ? "Null" : message.ToString());
      Console.Out.WriteLine(line);
      logged?.Invoke(line);
    }

    public static void Log(object message) => Write("", message, null);
    public static void Log(object message, Object context) => Write("", message, context);
    public static void LogWarning(object message) => Write("Warning: ", message, null);
    public static void LogWarning(object message, Object context) => Write("Warning: ", message, context);
    public static void LogError(object message) { errorCount++; Write("Error: ", message, null); }
    public static void LogError(object message, Object context) { errorCount++; Write("Error: ", message, context); }
    public static void LogException(Exception exception) => LogException(exception, null);
    public static void LogException(Exception exception, Object context) { errorCount++; Write("Exception: ", exception, context); }
  }
}

namespace UnityEngine {
  public class UnityException : Exception {
    public UnityException() { }
    public UnityException(string message) : base(message) { }
  }
}
