using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// Sends the game's start and each newly seen joystick to Unity Analytics.
/// </summary>
public class UnityAnalyticsIntegration : MonoBehaviour
{
	public void Initialize()
	{
		Analytics.CustomEvent("GameStarted", new Dictionary<string, object> {
			{ "platform", Application.platform.ToString() },
			{ "language", Application.systemLanguage.ToString() },
		});
	}

	public void RegisterJoystick(string joystickName)
	{
		Analytics.CustomEvent("JoystickRegistered", new Dictionary<string, object> {
			{ "name", joystickName },
		});
	}
}
