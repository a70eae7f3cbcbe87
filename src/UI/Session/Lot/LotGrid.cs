using System.Collections.Generic;
using System;
using Game.Services;
using Game.Session.Board;
using Game.Session.Sim;
using Game.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.UI.Session.Lot
{
	/// <summary>
	/// Draws the lot's grid lines, border lines and floor number labels on the UI canvas, plus a
	/// shaded overlay sized to the lot. Initialize must run before Show, Hide or
	/// RepositionElements, since those use the objects it builds.
	/// </summary>
	public class LotGrid
	{
		private CameraService _camera;

		private GameObject _overlay;
		private GameObject _container;

		private List<GameObject> _hlines;
		private List<GameObject> _vlines;
		private List<GameObject> _floorlabels;

		private static readonly String BACKGROUNDPREFAB = "Lot Overlay Background";

		public LotGrid()
		{
		}

		public void Initialize()
		{
			_camera = serv.camera;

			_overlay = GenerateBackground(BACKGROUNDPREFAB);

			_container = new GameObject();
			_container.name = "Lot Rulers Container";
			_container.transform.SetParent(UIUtil.FindCanvas().transform);
			// First sibling so the rulers render behind every other element on the canvas.
			_container.transform.SetAsFirstSibling();
			AddRulers();

			// Starts hidden; Show turns it on and lays it out for the current camera.
			Hide();
		}

		public void Release()
		{
			Hide();

			// Rulers are destroyed before the container itself, and the lists are emptied with
			// them.
			RemoveRulers();

			GameObject.Destroy(_container);
			GameObject.Destroy(_overlay);

			_container = null;
			_overlay = null;

			_camera = null;
		}

		public void Show()
		{
			_overlay.SetActive(true);
			_container.SetActive(true);
			RepositionElements();
		}

		public void Hide()
		{
			_overlay.SetActive(false);
			_container.SetActive(false);
		}

		private GameObject GenerateBackground(string prefabname)
		{
			UnityEngine.Object prefab = Resources.Load(prefabname);
			GameObject go = GameObject.Instantiate(prefab) as GameObject;

			RepositionBackground(go);
			return go;
		}

		private void RepositionBackground(GameObject bg)
		{
			// The overlay covers the lot exactly, in world units: e.g. left 10, width 20 with a
			// cell width of 2 gives xMin 20 and width 40.
			LotBoundaries bounds = ctx.scenario.board.lot;
			Rect rect = new Rect
			{
				xMin = bounds.left * Grid.CELLSIZE.x,
				yMin = bounds.bottom * Grid.CELLSIZE.y,
				width = bounds.width * Grid.CELLSIZE.x,
				height = bounds.height * Grid.CELLSIZE.y
			};

			BackdropManager.ResizeGameObjectToMatchRect(bg, rect);

			// must set position
			Vector3 vector = bg.transform.localPosition;
			// Only depth is changed here, so the overlay sorts on the lot overlay layer while
			// keeping the x and y set by the resize.
			vector.z = global::Game.Entities.Config.AnimationEntry.FindDepth(global::Game.Entities.Config.AnimationLayer.LotOverlay);
			bg.transform.localPosition = vector;
		}

		private void RemoveRulers()
		{
			// Skipped when the container has no children, so the lists are left as they are.
			if (_container.transform.childCount > 0)
			{
				_vlines.Clear();
				_hlines.Clear();
				_floorlabels.Clear();

				UIUtil.DestroyAllChildren(_container);
			}
		}

		private void AddRulers()
		{
			LotBoundaries bounds = ctx.scenario.board.lot;
			// One label per floor, and one more line than cells on each axis, because lines sit on
			// both edges of every cell: a lot 5 wide has 6 vertical lines.
			_floorlabels = new List<GameObject>(bounds.height);
			_hlines = new List<GameObject>(bounds.height + 1);
			_vlines = new List<GameObject>(bounds.width + 1);

			CreateElements();
			RepositionElements();
		}

		internal void RecreateAllRulers()
		{
			RemoveRulers();
			AddRulers();
		}

		private void CreateElements()
		{
			LotBoundaries lotbound = ctx.scenario.board.lot;

			// create the rulers
			int vcount = lotbound.width + 1;
			for (int i = 0; i < vcount; i++)
			{
				// The first and last lines are the lot edges and use the border prefab; the rest
				// are grid lines.
				bool first = (i == 0) || (i == vcount - 1);
				UIPrefab prefab = first ? UIPrefab.LotVLineBorder : UIPrefab.LotVLine;
				_vlines.Add(UIUtil.MakeUIPrefab(prefab, _container));
			}

			int hcount = lotbound.height + 1;
			for (int i = 0; i < hcount; i++)
			{
				bool first = (i == 0) || (i == hcount - 1);
				UIPrefab prefab = first ? UIPrefab.LotHLineBorder : UIPrefab.LotHLine;
				_hlines.Add(UIUtil.MakeUIPrefab(prefab, _container));
			}

			// create the floornumber labels
			for (int i = 0, c = lotbound.height; i < c; i++)
				_floorlabels.Add(UIUtil.MakeUIPrefab(UIPrefab.LotFloorNumber, _container));
		}

		/// <summary>
		/// Needs calling whenever the camera moves or zooms, since every element is placed in
		/// screen space.
		/// </summary>
		internal void RepositionElements()
		{
			Grid grid = ctx.board.grid;
			LotBoundaries lotbound = ctx.scenario.board.lot;

			// rebuild everything when the boundaries have changed underneath us
			bool rebuild = false;
			// If the lot has been resized since the rulers were made, the counts no longer match,
			// so the overlay and all rulers are rebuilt; RecreateAllRulers ends in AddRulers,
			// which repositions them, so returning here is enough.
			if (_vlines.Count != lotbound.width + 1)
				rebuild = true;

			if (_hlines.Count != lotbound.height + 1)
				rebuild = true;

			if (_floorlabels.Count != lotbound.height)
				rebuild = true;

			if (rebuild)
			{
				RepositionBackground(_overlay);

				RecreateAllRulers();
				return;
			}

			// reposition the rulers
			GridPos origin = new GridPos(lotbound.left, lotbound.bottom);
			GridPos modifier = new GridPos(lotbound.width, lotbound.height);

			// first find the local positions of the corners so we're centered correctly
			Vector2 leftbottom = _camera.WorldToScreenPos(grid.GridPosToWorldPos(origin));
			Vector2 righttop = _camera.WorldToScreenPos(grid.GridPosToWorldPos(origin.Add(modifier)));
			float screenheight = righttop.y - leftbottom.y;
			float screenwidth = righttop.x - leftbottom.x;
			float zoom = _camera.GetZoom();
			
			// With zoom over 1000 the vertical grid lines get skip 0 and are hidden, leaving only
			// the borders; at other zooms every line shows.
			int skipcount = (zoom > 1000f) ? 0 : 1;

			// reposition vertical lines
			int skip = 1;
			for (int i = 0, c = _vlines.Count; i < c; i++)
			{
				bool border = (i == 0) || (i == c - 1);
				AdjustLine(_vlines[i], border, origin.x + i, origin.y, 0f, screenheight, skipcount);
			}

			// reposition horizontal lines
			for (int i = 0, c = _hlines.Count; i < c; i++)
			{
				bool border = (i == 0) || (i == c - 1);
				// Horizontal lines and labels always use skip 1, so they stay visible at any zoom.
				AdjustLine(_hlines[i], border, origin.x, origin.y + i, screenwidth, 0f, skip);
			}

			// reposition floor labels
			Vector2 tilesize = new Vector2(screenwidth / lotbound.width, screenheight / lotbound.height);
			// Labels are measured from floor 0, not from the lot's bottom, so AdjustLabel can
			// place floor n at n and a half floors above it.
			Vector2 floororigin = _camera.WorldToScreenPos(grid.GridPosToWorldPos(new GridPos(lotbound.left, 0)));
			for (int i = 0, c = _floorlabels.Count; i < c; i++)
				AdjustLabel(_floorlabels[i], floororigin, i + lotbound.bottom, tilesize, skip);
		}

		/// <summary>
		/// Exactly one of screenwidth and lineheight is expected to be positive: lineheight for a
		/// vertical line, screenwidth for a horizontal one. Only that axis is resized and tested
		/// against skip.
		/// </summary>
		private void AdjustLine(GameObject line, bool border, int x, int y, float screenwidth, float lineheight, int skip)
		{
			// first find the local positions of the corners so we're centered correctly
			WorldPos world = new WorldPos(x * Grid.CELLSIZE.x, y * Grid.CELLSIZE.y);
			RectTransform rect = line.GetComponent<RectTransform>();
			rect.localPosition = _camera.WorldToScreenPos(world);
			rect.KlugeGoddamnUnity2017LocalPositionBug();

			// A skip of zero or less hides every non-border line and also keeps Modulus from being
			// called with zero.
			bool show = skip > 0;

			if (lineheight > 0f)
			{
				rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lineheight);
				show = show && MathUtil.Modulus(x, skip) == 0;
		}

			if (screenwidth > 0f)
			{
				rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, screenwidth);
				show = show && MathUtil.Modulus(y, skip) == 0;
			}

			// show if skip is good or it's a border line
			line.SetActive(border ? true : show);
	}

		private void AdjustLabel(GameObject label, Vector2 origin, int floor, Vector2 screenFloorSize, int skip)
		{
			// Visibility depends on the floor number, not the label's index; skip must be nonzero
			// here.
			label.SetActive(MathUtil.Modulus(floor, skip) == 0);
			RectTransform rect = label.GetComponent<RectTransform>();

			// The x position is never less than one cell width on screen, so labels stay on screen
			// when the lot's left edge scrolls past it.
			float x = Math.Max(origin.x, screenFloorSize.x);
			// Centred vertically in the floor: floor 2 with cells 30 high sits 75 above floor 0.
			float y = origin.y + (floor + 0.5f) * screenFloorSize.y;

			rect.localPosition = new Vector3(x, y);
			rect.KlugeGoddamnUnity2017LocalPositionBug();
			// The label is three quarters of a floor tall, leaving a gap between neighbouring
			// labels.
			rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, screenFloorSize.y * 0.75f);
			label.GetComponent<TMPro.TextMeshProUGUI>().text = floor.ToString();
		}

	}
}
