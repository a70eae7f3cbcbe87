/*
 * Runs deferred work on the main thread, driven by the service Update:
 * - Add queues a step; steps run in order, one per Update, so a long start-up spreads over frames
 *   and the screen redraws between steps.
 * - CallNextFrame runs a callback in the first Update of a later frame.
 * - StartCoroutine runs an engine coroutine on a hidden object the sequencer owns.
 * PrepareForShutdown drops all pending work and stops the coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MideTra.Services
{
	public class ActionSequencer : IUpdateService
	{
		private readonly Queue<System.Action> _steps = new Queue<System.Action>();
		private readonly List<KeyValuePair<int, System.Action>> _nextFrame = new List<KeyValuePair<int, System.Action>>();
		private MonoBehaviour _runner;

		public void Initialize()
		{
		}

		public void Release()
		{
			PrepareForShutdown();
			if (_runner != null)
			{
				Object.Destroy(_runner.gameObject);
				_runner = null;
			}
		}

		public void Add(System.Action step)
		{
			_steps.Enqueue(step);
		}

		public void CallNextFrame(System.Action callback)
		{
			_nextFrame.Add(new KeyValuePair<int, System.Action>(Time.frameCount, callback));
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (_runner == null)
			{
				_runner = new GameObject("ActionSequencer").AddComponent<global::Game.Services.CoroutineRunner>();
			}
			return _runner.StartCoroutine(routine);
		}

		public void PrepareForShutdown()
		{
			_steps.Clear();
			_nextFrame.Clear();
			if (_runner != null)
			{
				_runner.StopAllCoroutines();
			}
		}

		public void Update()
		{
			if (_nextFrame.Count > 0)
			{
				// Callbacks queued during this frame, including by the callbacks run here, wait.
				int frame = Time.frameCount;
				var due = _nextFrame.FindAll(entry => entry.Key < frame);
				_nextFrame.RemoveAll(entry => entry.Key < frame);
				foreach (var entry in due)
				{
					entry.Value();
				}
			}
			if (_steps.Count > 0)
			{
				_steps.Dequeue()();
			}
		}
	}
}
