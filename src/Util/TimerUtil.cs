/*
 * Runs an action later through coroutines started on Game.instance, either one frame later or
 * after a number of seconds.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Game.Util
{
	public class TimerUtil
	{
		static IEnumerator RunNextFrameHelper(System.Action action)
		{
			// Yielding 0 waits one frame, so the action runs during the next frame.
			yield return 0;
			action();
		}

		static IEnumerator RunAfterTimeHelper(System.Action action, float seconds)
		{
			// WaitForSeconds counts scaled time, so Time.timeScale changes the real delay.
			yield return new WaitForSeconds( seconds );
			action();
		}

		public static void RunNextFrame(System.Action action)
		{
			Game.instance.StartCoroutine( RunNextFrameHelper( action ) );
		}

		public static void RunAfterTime(System.Action action, float seconds)
		{
			Game.instance.StartCoroutine( RunAfterTimeHelper( action, seconds ) );
		}
	}
}
