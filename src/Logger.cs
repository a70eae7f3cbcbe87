/*
 * The game's one logger. Writes messages through UnityEngine.Debug; warnings and errors are then
 * handed to OnWarning and OnError, when something has registered there.
 */
using System;
using UnityEngine;

public static class Logger
{
	public static Action<object> OnWarning;
	public static Action<object> OnError;

	public static void Log(object message) {
		Debug.Log(message);
	}

	public static void Warning(object message) {
		Debug.LogWarning(message);
		OnWarning?.Invoke(message);
	}

	public static void Error(object message) {
		Debug.LogError(message);
		OnError?.Invoke(message);
	}
}
