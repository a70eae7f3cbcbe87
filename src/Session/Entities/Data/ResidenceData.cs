using System.Collections.Generic;
using Game.Session.Entities.Config;
namespace Game.Session.Entities.Data {
	public class ResidentData{
		public string tmpl;
		public int id;
		public Gender gender = Gender.U;
		public bool adult = true;
	}
	
	public class ResidentSetData {
		public string archetype;
		public int tospawn;
		public List<ResidentData> peeps;

		/// <summary>
		/// tospawn counts residents still to spawn; an id of zero marks an unspawned slot.
		/// </summary>
		public bool ShouldSpawnResidentPeep { get { return tospawn > 0; } }
		public int FindIndexOfNextResidentToSpawn() {
			if (tospawn <= 0) {
				return -1;
			}
			for (int i = 0, e = peeps.Count; i < e; i++) {
				if (peeps[i].id == 0) {
					return i;
				}
			}
			return -1;
		}


		/// <summary>
		/// Counts only spawned adults.
		/// </summary>
		public int CountAdults() {
			int adults = 0;
			for (int i = 0, e = peeps.Count; i < e; i++) {
				ResidentData rd = peeps[i];
				if (rd.id != 0) {
					if (rd.adult) {
						adults++;
					}
				}
			}

			return adults;
		}

		/// <summary>
		/// Counts unspawned children too.
		/// </summary>
		public bool HasChildren() {
			for (int i = 0, e = peeps.Count; i < e; i++) {
				if (!peeps[i].adult) {
					return true;
				}
			}
			return false;
		}
	}

	public class ResidenceData {
		public ResidentSetData residents;
	}
}
