using Game.AI;
using Game.Services.Settings;
using Game.Session.Entities.Config;
using System.Collections.Generic;
using Action = MideTra.AI.Action;

namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Runs a queue of game scripts for an entity and starts the configured onfail script when an
    /// action fails.
    /// </summary>
    public class ScriptComponent : BaseComponent
    {
		public GameScriptQueue queue;

		public ScriptComponent() {}

		public ScriptConfig config { get { return _baseConfig as ScriptConfig; } }

		public override void OnAfterCreated (Entity entity, BaseConfig config)
        {
			base.OnAfterCreated (entity, config);
			queue = new GameScriptQueue ();
			queue.Initialize (entity);
			// Unsubscribed in OnBeforeDestroyed before the queue is released.
			queue.OnScriptStopped.Add (OnFailure);
		}

		public override void OnBeforeDestroyed ()
        {
			queue.OnScriptStopped.Remove (OnFailure);
			queue.Release ();
			queue = null;
			base.OnBeforeDestroyed ();
		}

		/// <summary>
		/// Reacts only to unsuccessful stops whose context is a GameAction; the fallback script
		/// reuses the failed script's task.
		/// </summary>
		private void OnFailure (GameScript script, bool success, object context)
        {
			if (success) {
				return;
			}
			if (context as GameAction == null) {
				return;
			}
			var scriptname = queue.context.onfail;
			if (scriptname == null) {
				return;
			}
			var failscript = ScheduleManager.MakeScriptInstance (scriptname, script.task);
			if (failscript == null) {
				Logger.Error ("Failed to create failure handler named " + scriptname + " for script " + script.Name);
				return;
			}
			// The fallback goes through the same queue, so its own failure can start another
			// onfail script.
			AddScript (failscript);
		}

		public bool IsScriptRunning { get { return !queue.IsEmpty; } }

		public void AddScript (GameScript script)
		{
			queue.Run (script);
		}

		public void AddScript (List<Action> actions)
		{
			AddScript (new GameScript (actions));
		}

		public void Abort (bool success)
		{
			queue.StopAllScripts (success);
		}

		private void Update ()
		{
			queue.OnUpdate ();
		}
    }
}
