using System.Linq;
using System.Text;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Services;
using Game.UI.Popups;
using Game.Util;
using UnityEngine;

namespace Game.UI.Session.Mods
{
	/// <summary>
	/// Tooltip for an entry in the decoration popup: name, description and build cost.
	/// </summary>
	public class PlaceModMouseOver : MouseOvers.BaseMouseOver
	{
		private StringBuilder _sb = new StringBuilder();

		public PlaceModMouseOver()
		{
		}

		public PlaceModPopup.EntryContext GetContext()
		{
			return context.GetComponent<PlaceModPopup.EntryContext>();
		}

		protected override GameObject CreateGameObject()
		{
			return UIUtil.MakeUIPrefab(UIPrefab.PlaceModMouseover);
		}

		public override void OnDestroy()
		{
			_sb.Length = 0;
			base.OnDestroy();
		}

		public override void RefreshGameObject()
		{
			var context = GetContext();
			// Needs an EntryContext whose template is set by PlaceModPopup.UpdateEntry; otherwise
			// it logs and leaves the text unchanged.
			if (context.template == null)
			{
				Logger.Error("Malformed button context: " + context);
				return;
			}

			var template = context.template;
			var unitinfo = template.unit;
			// Cost is worked out at the moment the tooltip is shown, so it matches the current
			// game state.
			var cost = new Money(unitinfo.buildcost.EvaluateGameStateOnly());
			_sb.AppendLine(Loc.Get(unitinfo.locname));
			_sb.AppendLine(Loc.Get(unitinfo.locdesc));
			_sb.AppendLine();
			_sb.Append(FeedbackUtil.MakeCostFeedbackString(cost));
			UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
		}

	}

}
