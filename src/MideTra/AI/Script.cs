/*
 * A named list of actions run one after another by a ScriptQueue. When the last action succeeds
 * the queue stops the script with success; when an action fails the queue stops it with failure.
 * A script that finishes or fails while another one interrupts it is stopped when it is back at
 * the head of its queue.
 */
using System.Collections.Generic;

namespace MideTra.AI
{
	public class Script
	{
		public string Name { get; private set; }

		public ScriptQueue Queue { get; internal set; }

		private readonly List<Action> _actions;
		private int _index;
		private bool _stopping;

		internal Action FailedAction { get; private set; }

		public Script(string name, List<Action> actions)
		{
			Name = name;
			_actions = actions ?? new List<Action>();
			foreach (Action action in _actions)
			{
				action.Script = this;
			}
		}

		/// <summary>
		/// The action to start or update next; null once all have succeeded.
		/// </summary>
		internal Action Current
		{
			get { return _index < _actions.Count ? _actions[_index] : null; }
		}

		internal void OnActionStopped(Action action, bool success)
		{
			if (_stopping)
			{
				return;
			}
			bool head = Queue != null && Queue.Head == this;
			if (!success)
			{
				FailedAction = action;
				if (head)
				{
					Queue.StopCurrentScript(false, action);
				}
				return;
			}
			_index++;
			if (Current == null && head)
			{
				Queue.StopCurrentScript(true, null);
			}
		}

		/// <summary>
		/// Called by the queue after taking the script off: the running action is stopped too, and
		/// its stop no longer moves the script on.
		/// </summary>
		internal void Stop(bool success)
		{
			_stopping = true;
			Action action = Current;
			if (action != null && action.IsActive)
			{
				action.Stop(success);
			}
		}
	}
}
