using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

/// <summary>
/// Measures how long a piece of work takes and logs it.
/// </summary>
public static class Timing
{
	public static void TimeAction(string label, UnityEngine.Object context, Action action)
	{
		var stopwatch = Stopwatch.StartNew();
		action();
		stopwatch.Stop();
		Debug.Log(label + " took " + stopwatch.ElapsedMilliseconds + " ms", context);
	}
}
