using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class EventLog : MonoBehaviour {
	[Multiline(10)]
	public string data;
	public bool usePlayerPrefs;
	private List<LogObject> objects;

	private static readonly string playerPrefKey = Persistency.PlayerPrefPrefix + "EventLog";
	private static readonly Persistency.PersistentInt eventId = new Persistency.PersistentInt("EventId", 0);

	public void Initialize()
	{
		if (usePlayerPrefs) {
			data = ReadEventLog();
		}
	}

	public List<LogObject> ReadEventLogObjects()
	{
		if (objects != null) {
			// Callers share this list; changing it changes the cache.
			return objects;
		}

		objects = new List<LogObject>();
		string log = ReadEventLog();
		string[] lines = log.Split('\n');

		// log that ends with newline creates empty last entry in lines, skip it.
		for (int i = 0; i < lines.Length - 1; ++i) {
			string jsonLine = lines[i];
			try {
				var dict = Json.Deserialize(jsonLine) as Dictionary<string, object>;
				// A line that is not a JSON object with a string TypeId throws here and is only
				// logged, so one bad line does not stop the rest.
				string typeId = (string)dict["TypeId"];
				if (typeId == typeof(EvolvedEvent).ToString()) {
					objects.Add(new EvolvedEvent(dict));
				} else if (typeId == typeof(CorpseEvent).ToString()) {
					objects.Add(new CorpseEvent(dict));
				} else if (typeId == PodEvent.EventTypeId) {
					objects.Add(new PodEvent(dict));
				} else {
					Debug.LogWarning("Unknown log entry TypeId: " + typeId);
				}
			} catch (System.Exception e) {
				Debug.LogException(e);
			}
		}
		return objects;
	}

	//Note: will invalidate objects, so careful with callers.
	public void RemoveEvent(int eventId)
	{
		List<LogObject> eventLog = ReadEventLogObjects();
		int numRemoved = eventLog.RemoveAll(o => o.eventId == eventId);
		// Ids are expected to be unique; several matches are all removed and written back.
		if (numRemoved != 1) {
			Debug.LogError("Unexpected number of events removed: " + numRemoved, this);
			if (numRemoved == 0) {
				return;
			}
		}
		WriteEventLogObjects(eventLog);
	}

	public void WriteEventLogObjects(List<LogObject> objectLog)
	{
		string log = string.Empty;
		// Each item in the list is serialized separately, one per line.
		foreach (var o in objectLog) {
			log += o.ToString() + "\n";
		}
		WriteEventLog(log);
		// Set after WriteEventLog, which nulls the cache, so the written list becomes the cache.
		objects = objectLog;
	}

	string ReadEventLog()
	{
		if (usePlayerPrefs) {
			return PlayerPrefs.GetString(playerPrefKey, string.Empty);
		}
		return data;
	}

	void WriteEventLog(string log)
	{
		PlayerPrefs.SetString(playerPrefKey, log); 
		data = log;
		// Clears the cache so the next read parses the log again.
		objects = null;
	}

	public void DeleteData()
	{
		data = string.Empty;
		objects = null;
	}

	public static List<LogObject> TrimFromEnd<T>(List<LogObject> log, int limit)
	{
		int count = 0;
		var result = new List<LogObject>();
		// iterate from end.
		for (int i = log.Count - 1; i >= 0; --i) {
			var entry = log[i];
			// Entries of type T beyond the first limit found from the end are dropped; other types
			// are always kept. Example: limit 2, T entries A,B,C in order keeps B and C.
			if (entry is T) {
				if (count >= limit)
					continue;
				++count;
			}
			result.Add(entry);
		}
		// Entries were collected newest first, so reverse to restore the original order.
		result.Reverse();
		return result;
	}
	
	public static List<LogObject> TrimFromStart<T>(List<LogObject> log, int limit)
	{
		int count = 0;
		var result = new List<LogObject>();
		// iterate from beginning.
		foreach (var entry in log) {
			if (entry is T) {
				// Same rule as TrimFromEnd but counted from the start, so the oldest T entries
				// survive.
				if (count >= limit)
					continue;
				++count;
			}
			result.Add(entry);
		}
		return result;
	}
	
	public int NextEventId()
	{
		// Pre-increment, so the first id handed out is 1 and never the invalid -1.
		return ++eventId.value;
	}

	// Base class, everything that goes in the event log is a log object.
	public abstract class LogObject
	{
		// -1 means the eventId is invalid.
		public int eventId = -1;
	}

}
