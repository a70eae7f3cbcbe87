using System;
using System.Diagnostics;
using MideTra.Math;
using MideTra.Util;
using UnityEngine;
using Game.Util;

namespace Game.Session.Board {
	/// <summary>
	/// A world position is an (x, y) position in unity space
	/// </summary>
	[DebuggerDisplay("WorldPos: {ToString()}")]
	public struct WorldPos : IEquatable<WorldPos> {
		public float x;
		public float y;

		public WorldPos(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public float DistanceTo(WorldPos other) {
			return VectorUtil.Distance(x, y, other.x, other.y, 2.0f);
		}

		public static implicit operator Vector2(WorldPos pos) {
			return new Vector2(pos.x, pos.y);
		}

		/// <summary>
		/// The z component is left at 0.
		/// </summary>
		public static implicit operator Vector3(WorldPos pos) {
			return new Vector3(pos.x, pos.y);
		}

		/// <summary>
		/// Drops z, so a round trip through Vector3 loses any depth value.
		/// </summary>
		public static explicit operator WorldPos(Vector3 vec) {
			return new WorldPos(vec.x, vec.y);
		}

		public static explicit operator WorldPos(Vector2 vec) {
			return new WorldPos(vec.x, vec.y);
		}

		public static WorldPos Lerp(WorldPos a, WorldPos b, float p) {
			return new WorldPos(MathUtil.Interpolate(p, a.x, b.x), MathUtil.Interpolate(p, a.y, b.y));
		}

		public override string ToString() {
			return "[" + this.x + ", " + this.y + "]";
		}

		public WorldPos Add(WorldPos other) {
			return new WorldPos(x + other.x, y + other.y);
		}

		public WorldPos Add(float x, float y) {
			return new WorldPos(this.x + x, this.y + y);
		}

		public WorldPos Multiply(float scalar) {
			return new WorldPos(x * scalar, y * scalar);
		}

		public bool Equals(WorldPos other) {
			return x == other.x && y == other.y;
		}

		public override bool Equals(object obj) {
			return obj != null && obj is WorldPos && Equals((WorldPos) obj);
		}

		public override int GetHashCode() {
			return x.GetHashCode() ^ y.GetHashCode();
		}

		public static bool operator ==(WorldPos a, WorldPos b) {
			return a.Equals(b);
		}

		public static bool operator !=(WorldPos a, WorldPos b) {
			return !a.Equals(b);
		}
	}

	/// <summary>
	/// A grid position is an integral (x, y) position in buildable cell-unit space
	/// </summary>
	[DebuggerDisplay("GridPos: {ToString()}")]
	public struct GridPos : IEquatable<GridPos> {
		public int x;
		public int y;

		public GridPos(int x, int y) {
			this.x = x;
			this.y = y;
		}

		public float DistanceTo(GridPos other) {
			return VectorUtil.Distance(x, y, other.x, other.y, 2.0f);
		}

		public float DistanceTo(GridPosF other) {
			return VectorUtil.Distance(x, y, other.x, other.y, 2.0f);
		}

		public GridPos Add(GridPos other) {
			return new GridPos(x + other.x, y + other.y);
		}

		public GridPos Add(int x, int y) {
			return new GridPos(this.x + x, this.y + y);
		}

		/// <summary>
		/// Adding fractional offsets promotes the result to GridPosF; the integer overloads keep
		/// GridPos.
		/// </summary>
		public GridPosF Add(float x, float y) {
			return new GridPosF(this.x + x, this.y + y);
		}

		public GridPosF Add(GridPosF other) {
			return new GridPosF(x + other.x, y + other.y);
		}

		/// <summary>
		/// Scaling can yield fractional values, so the result is a GridPosF rather than a GridPos.
		/// </summary>
		public GridPosF Multiply(float scalar) {
			return new GridPosF(x * scalar, y * scalar);
		}

		public static implicit operator GridPosF(GridPos pos) {
			return new GridPosF(pos.x, pos.y);
		}

		public override string ToString() {
			return "[" + this.x + ", " + this.y + "]";
		}

		public bool Equals(GridPos other) {
			return x == other.x && y == other.y;
		}

		public override bool Equals(object obj) {
			return obj != null && obj is GridPos && Equals((GridPos) obj);
		}

		public override int GetHashCode() {
			// Same XOR hash as the other position types: mirrored pairs and equal-coordinate
			// positions collide.
			return x.GetHashCode() ^ y.GetHashCode();
		}

		public static bool operator ==(GridPos a, GridPos b) {
			return a.Equals(b);
		}

		public static bool operator !=(GridPos a, GridPos b) {
			return !a.Equals(b);
		}
	}

	/// <summary>
	/// A grid position is a fractional (x, y) position in buildable cell-unit space
	/// </summary>
	[DebuggerDisplay("GridPosF: {ToString()}")]
	public struct GridPosF : IEquatable<GridPosF> {
		public float x;
		public float y;

		public GridPosF(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public float DistanceTo(GridPos other) {
			return VectorUtil.Distance(x, y, other.x, other.y, 2.0f);
		}

		public float DistanceTo(GridPosF other) {
			return VectorUtil.Distance(x, y, other.x, other.y, 2.0f);
		}


		public GridPosF Add(GridPosF other) {
			return new GridPosF(x + other.x, y + other.y);
		}

		public GridPosF Add(GridPos other) {
			return new GridPosF(x + other.x, y + other.y);
		}

		public GridPosF Add(float x, float y) {
			return new GridPosF(this.x + x, this.y + y);
		}

		public GridPosF Multiply(float scalar) {
			return new GridPosF(x * scalar, y * scalar);
		}

		/// <summary>
		/// Uses the board grid of the current session context, so this only works while a session
		/// grid is initialized.
		/// </summary>
		public WorldPos ToWorldPos() {
			return Game.ctx.board.grid.GridPosFToWorldPos(this);
		}

		/// <summary>
		/// Truncates toward negative infinity, not toward zero, so (-0.5, 1.7) maps to cell (-1,
		/// 1); a plain int cast would give (0, 1) and put negative coordinates in the wrong cell.
		/// </summary>
		public static explicit operator GridPos(GridPosF pos) {
			return new GridPos((int)System.Math.Floor(pos.x), (int)System.Math.Floor(pos.y));
		}

		public override string ToString() {
			return "[" + this.x + ", " + this.y + "]";
		}

		/// <summary>
		/// Exact float comparison, so positions reached through different arithmetic may compare
		/// unequal.
		/// </summary>
		public bool Equals(GridPosF other) {
			return x == other.x && y == other.y;
		}

		public override bool Equals(object obj) {
			return obj != null && obj is GridPosF && Equals((GridPosF)obj);
		}

		public override int GetHashCode() {
			// The XOR hash gives (a, b) and (b, a) the same hash, and any position with x == y
			// hashes to 0. Equality stays correct, but such keys collide in hash sets.
			return x.GetHashCode() ^ y.GetHashCode();
		}

		public static bool operator ==(GridPosF a, GridPosF b) {
			return a.Equals(b);
		}

		public static bool operator !=(GridPosF a, GridPosF b) {
			return !a.Equals(b);
		}
	}
}
