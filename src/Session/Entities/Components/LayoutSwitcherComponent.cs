using System.Collections.Generic;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;

namespace Game.Session.Entities.Components {

	/// <summary>
	/// Owns the persisted layout name and type. Sprite changes go through here so they survive save
	/// and load.
	/// </summary>
	public class LayoutSwitcherComponent : BaseComponent {

		public LayoutSwitcherComponent() {}

		public LayoutSwitcherConfig config { get { return _baseConfig as LayoutSwitcherConfig; } }
		public LayoutSwitcherData data { get { return _entity.data.layoutswitcher; } }

		//
		// setup
		//

		public override void OnAfterEntityAdded(bool loaded) {
			base.OnAfterEntityAdded(loaded);
			// migrate out of VendingData to new component
			if (_entity.data.vending != null && _entity.data.vending.layoutname != null) {
				_entity.data.layoutswitcher.layoutname = _entity.data.vending.layoutname;
				_entity.data.vending.layoutname = null;
			}
			RefreshCustomLayout();
		}

		//
		// business rules
		//

		public void ReplaceAndPersist(LayoutType layout) {
			ForceRefresh(layout);
			// I know this is naughty... but it's better than reimplementing SpriteComponent entirely(tm)
			data.currenttype = layout;
		}

		public void ForceRefresh(LayoutType layout) {
			_entity.components.sprite.ReplaceLayoutType(layout);
		}

		/// <summary>
		/// A position means a placement-time call, and no position means a cursor or preview call.
		/// Eventspaces choose nothing here.
		/// </summary>
		public void SelectLayout(GridPos? pos) {
			bool indirect = pos.HasValue;
			switch (config.selector) {
				case LayoutSelector.Vending: if (!indirect) SelectVendingLayout(); break;
				case LayoutSelector.Hvac: if (indirect) SelectHvacLayout(pos.Value, _entity.config); else SelectHvacCursor(); break;
				case LayoutSelector.Hotelrooms: if (indirect) SelectHotelLayout(); break;
				case LayoutSelector.Eventspaces: break; 
				default: Logger.Error("Used a selector of invalid type " + config.selector); break;
			}
		}

		private void SelectVendingLayout() {
			List<string> layouts = entity.config.sprite.layouts;

			// protecc
			if (VendingData.vendingindex >= layouts.Count) {
				VendingData.vendingindex = 0;
			}
			SetCustomLayout(layouts[VendingData.vendingindex]);
			_entity.components.vending.IncrementIndex();
		}

		private void SelectHvacCursor() {
			SetCustomLayout(entity.config.sprite.layouts[0]);
		}

		/// <summary>
		/// Faces standard when the left cell is open, else left-facing when the cell just past the
		/// footprint is open. Otherwise it logs and keeps the current layout.
		/// </summary>
		private void SelectHvacLayout(GridPos pos, EntityTemplate template) {
			GridCell cell = Game.ctx.board.grid.FindGridCell(pos);
			GridCell cell2 = cell.GetLeftNeighbor();
			if (cell2 == null || (!cell2.hasFloor && !cell2.hasUnit)) {
				SetCustomLayout(entity.config.sprite.layouts[0]);//standard texture
			}
			else {
				GridCell cell3 = Game.ctx.board.grid.FindGridCellOrNull(cell.pos.Add(template.placement.size.x, 0));
				if (cell3 == null || (!cell3.hasFloor && !cell3.hasUnit)) {
					SetCustomLayout(entity.config.sprite.layouts[1]);//facing left texture
				}else {
					Logger.Error("Invalid placement for hvac.");
				}
			}
		}

		private void SelectHotelLayout() {
			// The hash of the id picks the same layout on every load.
			int modo = (int)(_entity.components.ident.ConvertIdToHashUInt() % _entity.config.sprite.layouts.Count);
			SetCustomLayout(_entity.config.sprite.layouts[modo]);
		}
		
		private void SetCustomLayout(string newname) {
			data.layoutname = newname;
			RefreshCustomLayout();
		}

		private void RefreshCustomLayout() {
			// If the sprite rejects the name, it is cleared so the default layout applies and no
			// invalid name persists.
			bool forced = _entity.components.sprite.ForceLayoutName(data.layoutname);
			// the pieces are rebuilt for the new name; if we can't force the layout and need to revert the name,
			//  this also blats out the pieces we displayed from this layout name
			if (!forced) {
			// If layout is invalid, use the default
				data.layoutname = null;
			}
			_entity.components.sprite.ReinitializeLayoutPieces(false);
		}
	}
}
