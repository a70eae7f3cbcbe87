using Game.Systems;

namespace Game.Services.Settings
{
	/// <summary>
	/// Default tags for a named task, matched by exact task name.
	/// </summary>
	public class TaskDefault 
	{
		public string task;
		public TagList tags;

		public static bool Matcher(string key, TaskDefault def)
		{
			return key == def.task;
		}
	}
}
