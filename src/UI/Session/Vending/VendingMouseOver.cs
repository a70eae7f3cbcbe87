/*
 * Builds the hover text for a vending card: the definition's localized mouseover text followed by
 * details filled in from its entity template. When the template is not found, the text stands
 * alone and a warning is logged.
 */
using System.Text;
using Game.Services;
using Game.Session.Entities;
using Game.UI.MouseOvers;
using Game.Util;

namespace Game.UI.Session.Vending {
	public class VendingMouseOver : BaseMouseOver {
		StringBuilder _sb = new StringBuilder();

		protected override UnityEngine.GameObject CreateGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.VendingPopupMouseOver);
		}

		public override void OnDestroy() {
			_sb.Length = 0;
			base.OnDestroy();
		}

		public override void RefreshGameObject() {
			var def = this.context.GetComponent<VendingPopup.VendingCardContext>().def;

			_sb.Append(Loc.Get(def.locmouseover));

			var template = ctx.entityman.FindTemplate(def.template);
			if (template != null) {
				FeedbackUtil.PopulateFromTemplate(_sb, template);
			}
			else {
				Logger.Warning("Missing vending template: " + def.template);
			}

			UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
		}
	}
}
