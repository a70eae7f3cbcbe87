using Game.Session.Assets;
using UnityEngine;
using AnimationState = Game.Session.Assets.AnimationState;

namespace Game.Components
{

	public class LayoutSubsprite : MonoBehaviour
	{
		public LayoutPieceType type;
		public AnimationState state;
		public void Initialize(LayoutPieceType type)
		{
			var rend = GetComponent<Renderer>();
			var mf = GetComponent<MeshFilter>();
			// The state comes from the shared pool and must be freed by the owner.
			// RemoveLayoutPiece does this, but the border removal path does not.
			this.state = Game.ctx.materials.animStates.Allocate();
			this.state.SetCaches(rend, mf);
			this.type = type;
		}

		public bool isLayoutPiece => this.type == LayoutPieceType.LayoutPiece || this.type == LayoutPieceType.GrimePiece;
		public bool isBorderPiece => this.type == LayoutPieceType.BorderPiece;
		/// <summary>
		/// Only pieces with a positive fps count as animated. SpriteComponent skips per-frame
		/// layout updates when no piece is animated.
		/// </summary>
		public static bool IsAnimated(LayoutSubsprite sub) => sub.state != null && sub.state.anim != null && sub.state.anim.fps > 0;
	}
}
