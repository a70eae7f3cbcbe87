using System;
using System.Collections.Generic;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Sim;
using Game.Util;
using UnityEngine;

namespace Game.UI.Flyouts {

	/// <summary>
	/// Owns pooled floating texts; Initialize must run before any Make call and Release undoes it,
	/// after which Initialize is needed again.
	/// </summary>
	public class FlyoutManager {
		public static readonly Color FLYOUT_NEGATIVE_COLOR = new Color(1f, 0f, 0f);

		Dictionary<UIPrefab, FlyoutPool> _pools;
		List<BaseFlyout> _actives;
		GameObject _container;

		public FlyoutManager() {

		}

		public void Initialize() {
			_container = new GameObject();
			_container.name = "Flyout Container";
			_container.transform.SetParent(UIUtil.FindCanvas().transform);
			// First sibling puts flyouts behind every other canvas child, so dialogs and panels
			// draw over them.
			_container.transform.SetAsFirstSibling();

			_pools = new Dictionary<UIPrefab, FlyoutPool>();
			_actives = new List<BaseFlyout>();
		}

		public void Release() {
			// Actives go back to no pool here; they are released directly before the pools
			// themselves are released.
			foreach( var flyout in _actives ) {
				flyout.ReleaseGameObject();
			}
			_actives.Clear();

			foreach( var pool in _pools.Values ) {
				pool.Release();
			}
			_pools.Clear();

			_container.transform.SetParent(null);
			UnityEngine.Object.Destroy(_container);
			_container = null;
		}

		public Transform container => _container.transform;

		public void MakeMoneyFlyout(GridPosF pos, Money amount) {
			// Offset by half a cell, e.g. cell (3, 7) becomes (3.5, 7.5), its center.
			var flyoutPos = pos.Add(0.5f, 0.5f);
			var text = Services.Loc.Money(amount);
			// Zero counts as non-negative and shows white.
			var textColor = (amount < 0) ? FLYOUT_NEGATIVE_COLOR : Color.white;

			MakeSimpleTextFlyout(flyoutPos, text, textColor);
		}

		public void MakeMoneyFlyout(Entity e, Money amount) {
			var text = Services.Loc.Money(amount);
			var textColor = (amount < 0) ? FLYOUT_NEGATIVE_COLOR : Color.white;

			MakeSimpleTextFlyout(e, text, textColor);
		}

		public void MakeMoneyFlyout(GameObject go, Money amount) {
			var worldPos = go.transform.position;
			var text = Services.Loc.Money(amount);
			var textColor = (amount < 0) ? FLYOUT_NEGATIVE_COLOR : Color.white;

			// Only x and y of the transform are used; z is dropped.
			MakeSimpleTextFlyout(new WorldPos(worldPos.x, worldPos.y), text, textColor);
		}

		public void MakeTokenFlyout(Entity e, TokenType type, int amount) {
			var text = TokenUtil.GetTokenNumLoc(type, amount);
			var textColor = (amount < 0) ? FLYOUT_NEGATIVE_COLOR : Color.white;

			MakeSimpleTextFlyout(e, text, textColor);
		}

		public void MakeSimpleTextFlyout(Entity e, string text, Color color, float seconds = 1f, float dy = 30f) {
			GridPosF pos;
			e.components.placement.GetFootprintCenter(out pos);

			MakeSimpleTextFlyout(pos, text, color, seconds, dy);
		}

		public void MakeSimpleTextFlyout(GridPosF pos, string text, Color color, float seconds = 1f, float dy = 30f) {
			var worldPos = Game.ctx.board.grid.GridPosFToWorldPos(pos);

			MakeSimpleTextFlyout(worldPos, text, color, seconds, dy);
		}

		public void MakeSimpleTextFlyout(WorldPos pos, string text, Color color, float seconds = 1f, float dy = 30f) {
			var flyout = GetAndActivateFlyout(UIPrefab.FlyoutSimple) as TextFlyout;
			// Last sibling inside the container, so the newest flyout draws over older ones.
			flyout.go.transform.SetAsLastSibling();

			// The preference is a percentage, so 125 gives a scale of 1.25.
			var uiscale = Game.serv.saveload.player.prefs.game.uiscale / 100f;
			flyout.go.transform.localScale = new Vector2(uiscale, uiscale);

			flyout.Start(pos, seconds, dy);
			flyout.Set(text, color);
			// A zero-time update places the flyout at its start state before the first frame
			// renders.
			flyout.Update(0f);
		}

		/// <summary>
		/// Every allocated flyout is tracked in the active list so Update can expire and return it.
		/// </summary>
		BaseFlyout GetAndActivateFlyout(UIPrefab type) {
			var pool = GetOrAddPool(type);

			var flyout = pool.Allocate();
			_actives.Add(flyout);

			return flyout;
		}

		void FreeExpiredFlyout(BaseFlyout flyout) {
			// Pools are keyed by prefab type, so a flyout returns to the pool it came from.
			var pool = GetOrAddPool(flyout.type);
			pool.Free(flyout);
		}

		FlyoutPool GetOrAddPool(UIPrefab type) {
			FlyoutPool pool;
			var hasPool = _pools.TryGetValue(type, out pool);
			if (!hasPool) {
				pool = new FlyoutPool(type);
				pool.Initialize();
				_pools.Add(type, pool);
			}

			return pool;
		}

		public void Update() {
			var dt = UnityEngine.Time.deltaTime;

			// Iterating backwards keeps indices valid while expired entries are removed.
			for (var i=_actives.Count-1; i>=0; i--) {
				var flyout = _actives[i];
				flyout.Update(dt);

				if (flyout.IsExpired) {
					_actives.RemoveAt(i);
					FreeExpiredFlyout(flyout);
				}
			}
		}
	}
}
