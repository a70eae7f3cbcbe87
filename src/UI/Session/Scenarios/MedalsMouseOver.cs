/*
 * Builds the hover text for a medal column of the medals popup: the current scenario's medal name
 * for the hovered column's level, then a blank line. After that come a description of each goal
 * still active for that medal, or a congratulation line when no active record exists.
 */
using System.Text;
using Game.Services;
using Game.Session.Quests;
using Game.UI.MouseOvers;
using Game.Util;

namespace Game.UI.Session.Scenarios {
	public class MedalsMouseOver : BaseMouseOver {
		StringBuilder _sb = new StringBuilder();

		protected override UnityEngine.GameObject CreateGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.MedalsMouseOver);
		}

		public override void OnDestroy() {
			_sb.Length = 0;
			base.OnDestroy();
		}

		public override void RefreshGameObject() {
			MedalsPopup.MedalsContext context = this.context.GetComponent<MedalsPopup.MedalsContext>();
			MedalDefinition def = ctx.medals.GetCurrentScenarioMedalDefinition(context.level);

			_sb.AppendLine(Loc.Get(def.locname));
			_sb.AppendLine();

			MedalActiveRecord active = ctx.medals.FindActiveUnsafe(def.id);
			if (active != null) {
				foreach (var goalid in active.goalids) {
					ctx.goal.ProduceGoalDescription(goalid, _sb);
				}
			}
			else {
				_sb.AppendLine(Loc.Get("scenario.medals.congrats.mo"));
			}

			UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
		}
	}
}
