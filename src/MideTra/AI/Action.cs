/*
 * One step of a Script. The queue starts the step when it reaches it (OnStarted), then calls
 * OnUpdate once per queue update until the step calls Stop. Stop(true) moves the script on to its
 * next step; Stop(false) fails the script, and the queue is told with this action as context.
 * IsActive is true from the start until the stop, and stays true while another script interrupts
 * this one, so the step resumes with OnUpdate afterwards.
 */
namespace MideTra.AI
{
	public abstract class Action
	{
		public Script Script { get; internal set; }

		public bool IsActive { get; private set; }

		internal virtual void OnStarted()
		{
		}

		internal virtual void OnUpdate()
		{
		}

		public void Stop()
		{
			Stop(true);
		}

		/// <summary>
		/// Does nothing when the action is not running, so a late callback cannot stop it twice.
		/// </summary>
		public virtual void Stop(bool success)
		{
			if (!IsActive)
			{
				return;
			}
			IsActive = false;
			if (Script != null)
			{
				Script.OnActionStopped(this, success);
			}
		}

		internal void Start()
		{
			IsActive = true;
			OnStarted();
		}
	}
}
