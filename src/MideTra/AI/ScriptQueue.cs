/*
 * Runs scripts in order; only the head script runs. Each OnUpdate either starts the head's
 * current action or updates it, and stops the head once it has no action left or one of them
 * failed. PushHead interrupts: the new script runs first, and the interrupted one resumes where
 * it was. The stop methods take the scripts off the queue and stop their running actions; the
 * context tells listeners why (the failing action for a failure).
 */
using System.Collections.Generic;

namespace MideTra.AI
{
	public class ScriptQueue
	{
		private readonly List<Script> _scripts = new List<Script>();

		public Script Head
		{
			get { return _scripts.Count > 0 ? _scripts[0] : null; }
		}

		public bool IsEmpty
		{
			get { return _scripts.Count == 0; }
		}

		public void Add(Script script)
		{
			script.Queue = this;
			_scripts.Add(script);
		}

		/// <summary>
		/// Queues the script behind those already waiting; it starts on a later OnUpdate.
		/// </summary>
		public void Run(Script script)
		{
			Add(script);
		}

		public void PushHead(Script script)
		{
			script.Queue = this;
			_scripts.Insert(0, script);
		}

		public void OnUpdate()
		{
			Script script = Head;
			if (script == null)
			{
				return;
			}
			if (script.FailedAction != null)
			{
				StopCurrentScript(false, script.FailedAction);
				return;
			}
			Action action = script.Current;
			if (action == null)
			{
				StopCurrentScript(true, null);
			}
			else if (action.IsActive)
			{
				action.OnUpdate();
			}
			else
			{
				action.Start();
			}
		}

		public void StopCurrentScript(bool success)
		{
			StopCurrentScript(success, null);
		}

		public virtual void StopCurrentScript(bool success, object context)
		{
			Script script = Head;
			if (script == null)
			{
				return;
			}
			_scripts.RemoveAt(0);
			script.Stop(success);
		}

		public void StopAllScripts(bool success)
		{
			StopAllScripts(success, null);
		}

		public virtual void StopAllScripts(bool success, object context)
		{
			var scripts = _scripts.ToArray();
			_scripts.Clear();
			foreach (Script script in scripts)
			{
				script.Stop(success);
			}
		}
	}
}
