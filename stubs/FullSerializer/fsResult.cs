// Stand-in for FullSerializer.fsResult (FullSerializer library, not available here): success or failure of a
// (de)serialization step with its messages; results merge with += so one failed member does not hide the rest.
using System;
using System.Collections.Generic;

namespace FullSerializer {
  public struct fsResult {
    private bool _success;
    private List<string> _messages;

    public static readonly fsResult Success = new fsResult { _success = true };

    public static fsResult Warn(string warning) => new fsResult { _success = true, _messages = new List<string> { warning } };
    public static fsResult Fail(string warning) => new fsResult { _success = false, _messages = new List<string> { warning } };

    /// <summary>Fails if either failed; keeps both sets of messages.</summary>
    public fsResult Merge(fsResult other) {
      _success = _success && other._success;
      if (other._messages != null) {
        _messages = _messages == null ? new List<string>() : new List<string>(_messages);
        _messages.AddRange(other._messages);
      }
      return this;
    }

    public static fsResult operator +(fsResult a, fsResult b) => a.Merge(b);

    public bool Failed => !_success;
    public bool Succeeded => _success;
    public bool HasWarnings => _messages != null && _messages.Count > 0;
    public IEnumerable<string> RawMessages => _messages ?? (IEnumerable<string>)Array.Empty<string>();
    public string FormattedMessages => string.Join(",\n", RawMessages);

    /// <summary>Throws when the result failed.</summary>
    public fsResult AssertSuccess() {
      if (Failed) throw new Exception(FormattedMessages);
      return this;
    }
  }
}
