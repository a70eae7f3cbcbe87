/*
 * Renders the lot through the Camera on this object into an offscreen texture and returns the
 * result as JPG bytes. SetCamera must be called first; it grabs the camera and disables it so it
 * does not draw every frame. TakeScreenshot enables it, fits the orthographic view to the
 * building's extent, renders once and disables it again. The image is always 1024 pixels wide,
 * with its height set by the lot's aspect ratio.
 */
using UnityEngine;
using Game.Session.Board;
using Grid = Game.Session.Board.Grid;

namespace Game.Services
{
	/// <summary>
	/// Renders a screenshot of the lot into memory. 
	/// </summary>
	public class FullsizeScreenshot : MonoBehaviour
    {
		private const int SCREENIE_WIDTH = 1024;
		private Camera _camera;
		private RenderTexture _scrTx;
		private Texture2D _scr;
		private const int VerticalMargin = 3;
		private const int HorizontalMargin = 9;

		/// <summary>
		/// AdjustCamera sets this before every read; ReadScreen uses it to size the image.
		/// </summary>
		private float _lotAspectRatio = 1;

		public void SetCamera()
		{
			_camera = GetComponent<Camera>();
			SetCameraState(false);
		}


		/// <summary>
		/// Prerenders a result for display to menus.
		/// Returns the JPG bytes of the screenshot.
		/// </summary>
		public byte[] TakeScreenshot()
		{
			SetCameraState(true);
			AdjustCamera();	
			byte[] result = ReadScreen();
			SetCameraState(false);
			return result;
		}

		private byte[] ReadScreen()
		{
			int w = SCREENIE_WIDTH;
			// For example, a lot 40 units wide and 20 high gives an aspect of 2 and a 1024 by 512
			// image.
			int h = (int) (w / _lotAspectRatio);

			// The size can change between shots, so the old textures are destroyed and new ones
			// built every call; the check below is then always true.
			if (_scrTx != null) {
				Object.Destroy(_scrTx);
				Object.Destroy(_scr);
				_scrTx = null;
				_scr = null;
			}

			if (_scrTx == null) {
				_scrTx = new RenderTexture(w, h, 24);
				_scr = new Texture2D(w, h);
			}

			_camera.targetTexture = _scrTx;
			_camera.Render();
			// Clearing the target sends the camera back to drawing to the screen.
			_camera.targetTexture = null;

			// ReadPixels copies from the active render target, so the offscreen texture must be
			// active while it runs.
			RenderTexture.active = _scrTx;
			_scr.ReadPixels(new Rect(0, 0, w, h), 0, 0);
			RenderTexture.active = null;

			// JPG quality 90 out of 100.
			var jpg = _scr.EncodeToJPG(90);
			return jpg;
		}

		private void SetCameraState(bool active) 
		{
			_camera.enabled = active;
		}
	
		private static Rect AspectRatio(float scaleheight)
		{
			Rect r = new Rect();
			if (scaleheight < 1)
			{
				r.width = 1;
				r.height = scaleheight;
				r.x = 0;
				r.y = (1 - scaleheight) / 2;
			}
			else
			{
				float scalewidth = 1 / scaleheight;
				r.width = scalewidth;
				r.height = 1;
				r.x = (1 - scalewidth)/ 2;
				r.y = 0;
			}
			return r;
		}

		private void AdjustCamera()
		{
            var b = GetBounds();
			float width = b.i1; 
			float height = b.i2;
            Vector2 center = b.i3;

            _lotAspectRatio = width / height; 
			// orthographicSize is half the vertical view, so the lot's height fills the frame, and
			// its width fits because the image uses the same aspect ratio.
			_camera.orthographicSize = height * 0.5f; 
			// The Vector2 becomes a position with z set to 0.
			_camera.transform.position = center;
		}

		private Util.Tuple<float, float, Vector2> GetBounds()
		{
			Grid grid = Game.ctx.board.grid;
			var stats = Game.ctx.board.space.stats;
			var margin = BoardManager.BACKDROP_MARGIN;
			// The map size plus the backdrop margin on both sides caps the frame, so it never
			// extends past the backdrop.
			int mh = grid.mapheight + margin.y * 2; 
			int mw = grid.mapwidth + margin.x * 2;

			int leftcap = Mathf.Abs(stats.leftCap);
			// For example, leftCap -5 and rightCap 7 give 5 and 8 cells, plus 2 × 9 margin, for 31
			// cells, with the center shifted (8 − 5) / 2 = 1.5 cells to the right.
			int rightcap = Mathf.Abs(stats.rightCap) + 1;
			int caplength = leftcap + rightcap + HorizontalMargin*2;
			float width = Mathf.Min(caplength, mw) * Grid.CELLSIZE.x;

			// Floors count from 0 up; for example, maxFloor 4 and minFloor -2 give 5 floors, 2
			// below ground and 13 cells with margins, with the center 1.5 cells up.
			int floors = stats.maxFloor + 1;
			int subs = Mathf.Abs(stats.minFloor);
			int floorsize = floors + subs + VerticalMargin*2;
			float height = Mathf.Min(floorsize, mh) * Grid.CELLSIZE.y;

			float xoffset = (float)(rightcap - leftcap) / 2 * Grid.CELLSIZE.x;
			float yoffset = (float)(floors - subs) / 2 * Grid.CELLSIZE.y;
			return new Util.Tuple<float, float, Vector2>
			{
				i1 = width,
				i2 = height,
				i3 = new Vector2(xoffset, yoffset)
			};
		}
	}
}
