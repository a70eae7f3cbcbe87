/*
 * Plain records of quest progress that hold only data. An active record keeps a quest's id, its
 * start time and the ids of its goals. When the quest ends, it becomes a completed record that
 * copies the id and start time and adds the finish time and whether it succeeded. QuestData keys
 * both kinds by quest id.
 */
using System.Collections.Generic;

namespace Game.Session.Quests
{
	public class QuestActiveRecord
	{
		public string id;
		public float started;
		public List<string> goalids = new List<string>();

		public QuestActiveRecord()
		{
		}
		public QuestActiveRecord(string id, float started)
		{
			this.id = id;
			this.started = started;
		}
	}

	public class QuestCompletedRecord
	{
		public string id;
		public float started;
		public float finished;
		public bool successful;

		public QuestCompletedRecord()
		{
		}
		/// <summary>
		/// Copies only id and started; goalids is not carried into the completed record.
		/// </summary>
		public QuestCompletedRecord(QuestActiveRecord source, float finished, bool successful)
		{
			this.id = source.id;
			this.started = source.started;
			this.finished = finished;
			this.successful = successful;
		}
	}

	public class QuestData
	{
		public Dictionary<string, QuestActiveRecord> active = new Dictionary<string, QuestActiveRecord>();
		public Dictionary<string, QuestCompletedRecord> completed = new Dictionary<string, QuestCompletedRecord>();

		public QuestData()
		{
		}
	}
}
