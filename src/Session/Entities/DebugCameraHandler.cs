using System;
using System.Collections.Generic;
using Game.Services.Input;
using Game.Session.Input;
using Game.Util;
using UnityEngine;

namespace Game.Session.Entities {

	/// <summary>
	/// Debug key bindings that cycle through build templates, switch the backdrop color and filter
	/// which entities are drawn. It owns the key list until Reset clears it.
	/// </summary>
	internal class DebugCameraHandler : IKeyboardHandler {
		/// Contains the list of all optional keypresses we can do.
		/// The value should be high enough to fall below nonmodal actions
		/// but above "hide ui".
		private DebugKeyHandler _keyhandler;
		/// <summary>
		/// Template chosen by the last cycling key press. Null until one is pressed, so Tab does
		/// nothing before then.
		/// </summary>
		private string _last;

		/// Push a new keyboard handler to capture the list of debug keypresses.
		public DebugCameraHandler() {
			// Several of these letters are also read by wasCameraMovement below, which decides
			// whether keys fall through to lower handlers.
			var ke = new List<KeyInput>();

			//// Common

			// last item remembrance
			ke.Add(new KeyInput(KeyCode.Tab, BuildLast, KeyInput.PressType.Pressed));

			// build modes
			ke.Add(new KeyInput(KeyCode.Q, delegate { Game.serv.input.Push(new AddFloorInputMode(BuildMode.Default)); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.A, delegate { Build("path-elevator"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.Z, delegate { Game.serv.input.Push(new DeleteEntityMode()); }, KeyInput.PressType.Pressed));

			//// Suites and Big Room rotations

			ke.Add(new KeyInput(KeyCode.W, delegate { Build("office-level-one-a", "office-level-one-b", "office-level-one-c", "office-level-one-d", "office-level-one-e"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.S, delegate { Build("office-level-two-a", "office-level-two-b-dentist", "office-level-two-b-doctor", "office-level-two-c", "office-level-two-d"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.X, delegate { Build("office-level-three-a", "office-level-three-b", "office-level-three-c", "office-level-three-d", "office-level-three-e"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.E, delegate { Build("restaurant-level-one-a", "restaurant-level-one-b", "restaurant-level-one-c", "restaurant-level-one-d", "restaurant-level-one-e"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.D, delegate { Build("restaurant-level-two-a", "restaurant-level-two-b", "restaurant-level-two-c", "restaurant-level-two-d", "restaurant-level-two-e"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.C, delegate { Build("restaurant-level-three-a", "restaurant-level-three-b-italian", "restaurant-level-three-b-mexican", "restaurant-level-three-c-brunch"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.R, delegate { Build("retail-level-one-a", "retail-level-one-b", "retail-level-one-c", "retail-level-one-d", "retail-level-one-e-flowers", "retail-level-one-e-bottle"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.F, delegate { Build("retail-level-two-a", "retail-level-two-b", "retail-level-two-c-shoes", "retail-level-two-c-purses", "retail-level-two-d"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.V, delegate { Build("retail-level-three-a", "retail-level-three-b", "retail-level-three-c", "retail-level-three-d"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.T, delegate { Build("residence-level-one-studio-med", "residence-level-one-studio-high", "residence-level-one-studio-lux"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.G, delegate { Build("residence-level-one-low", "residence-level-one-med", "residence-level-one-high"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.B, delegate { Build("residence-level-two-low", "residence-level-two-high"); }, KeyInput.PressType.Pressed));

			//// Secondary Rotations

			// deco
			ke.Add(new KeyInput(KeyCode.Y, delegate { Build("deco-plaza-double-hedge", "deco-plaza-bench-double", "deco-plaza-tree-medium", "statue-outdoor-one"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.H, delegate { Build("painting-medium-one", "painting-medium-two", "painting-medium-three", "sculpture-medium-one", "sculpture-medium-two"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.N, delegate { Build("deco-seating-blue", "deco-seating-green", "deco-seating-orange", "deco-furniture-cabinet-darkbrown", "deco-furniture-cabinet-lightbrown", "deco-furniture-cabinet-twodrawers"); }, KeyInput.PressType.Pressed));

			// support
			ke.Add(new KeyInput(KeyCode.U, delegate { Build("support-maintenance", "support-construction"); }, KeyInput.PressType.Pressed));
			ke.Add(new KeyInput(KeyCode.J, delegate { Build("path-stairs"); }, KeyInput.PressType.Pressed)); // Stairs
			ke.Add(new KeyInput(KeyCode.M, delegate { Build("closet-electrical", "closet-plumbing"); }, KeyInput.PressType.Pressed));

			//// Debug

			// Green Screen (allows clipping)
			ke.Add(new KeyInput(KeyCode.Comma, ToggleGreenScreen, KeyInput.PressType.Pressed));

			// Entity Visibility
			ke.Add(new KeyInput(KeyCode.Period, ToggleVisibility, KeyInput.PressType.Pressed));

			// The handler keeps this same list rather than a copy.
			_keyhandler = new DebugKeyHandler(ke);
		}

		/// interface function
		public KeyboardHandler GetKeyHandler() {
			return _keyhandler;
		}

		/// Called just before this handler is removed from the stack.
		public void Reset() {
			// The inner handler is nulled after its own Reset, so GetKeyHandler returns null once
			// this handler has been removed.
			_keyhandler.Reset();
			_keyhandler = null;
		}

		/// build a new entity with the given template
		private void Build(params string[] templates) {
			int i = 0;

			// if the item is on the list, move to the next element
			int istart = ArrayUtil.IndexOf(templates, _last);
			// IndexOf gives -1 when _last is not in this group, so the first press picks element
			// 0. Pressing again steps forward and wraps: with five templates, index 4 goes back to
			// 0.
			i = (istart + 1) % templates.Length;

			// record the new item
			_last = templates[i];

			// build the last item
			BuildLast();
		}

		/// <summary>
		/// Pushes a fresh buy mode for whatever was picked last, so Tab repeats the previous choice
		/// across groups.
		/// </summary>
		private void BuildLast() {
			if (_last != null) {
				Game.serv.input.Push(new BuyEntityInputMode(_last));
			}
		}

		#region Debug

		//// Green Screen
		private readonly Color32[] GREENSCREENS = {
			new Color32(0, 255, 0, 255),
			new Color32(0, 255, 255, 255),
			new Color32(255, 0, 255, 255),
			Color.clear
		};
		/// <summary>
		/// Starts at -1 so the first press selects index 0. The clear entry at the end turns the
		/// backdrop off again, giving a four-step cycle.
		/// </summary>
		private int _gsindex = -1;
		private void ToggleGreenScreen() {
			// get color
			_gsindex = (_gsindex + 1) % GREENSCREENS.Length;
			Color32 color = GREENSCREENS[_gsindex];

			// turn on or off the green screen?
			bool onoff = color != Color.clear;
			// Visibility is switched before the color is set, and the color is left unchanged when
			// switching off.
			Game.ctx.backdrop.ShowGreenScreen(onoff);

			// if on, change the color
			if (onoff) {
				Game.ctx.backdrop.ColorizeGreenScreen(color);
			}
		}

		//// Entity Tests
		private readonly Predicate<Entity>[] VISIBILITY_TESTS = {
			// Guests
			delegate(Entity e) { return e.components.peep != null; },

			// Non-Guests/MWs
			delegate(Entity e) { return e.components.peep == null; },
			
			// Eyestrain
			delegate(Entity e) {
				// Matches entities drawn from the backdrop or sky atlases.
				Assets.MaterialName t = e.config.sprite.atlas;
				return
					t == Assets.MaterialName.Backdrop ||
					t == Assets.MaterialName.BackdropBuildings ||
					t == Assets.MaterialName.Sky;
			},

			// Endcaps
			delegate(Entity e) {
				// Entities that are not floors always stay visible under this filter. Floors stay
				// visible when they have no grid cell or no endcap.
				if (e.config.floor == null) { return true; }
				Board.GridCell cell = Game.ctx.board.grid.FindGridCellOrNull(e);
				return cell == null || !cell.hasEndcapAny;
			},

			// Off Switch
			delegate(Entity e) { return true; },
		};
		/// <summary>
		/// Must have one entry per visibility test, since both arrays are indexed with the same
		/// _visindex.
		/// </summary>
		private readonly Action[] ADDITIONAL_CALLBACKS = {
			delegate { },
			delegate { },
			delegate { },
			delegate { },
			delegate { }
		};
		/// <summary>
		/// Starts at -1 so the first press uses the guests test. The last test, which always
		/// returns true, shows everything again.
		/// </summary>
		private int _visindex = -1;
		private void ToggleVisibility() {
			// get next test
			_visindex = (_visindex + 1) % VISIBILITY_TESTS.Length;
			Predicate<Entity> p = VISIBILITY_TESTS[_visindex];

			// execute on all entities
			foreach (Entity e in Game.ctx.entityman.GetAllEntities()) {
				var s = e.components.sprite;
				if (s != null) {
					// Only the GreenScreenMacheen constraint is changed, leaving visibility set
					// through other constraints untouched.
					if (p(e)) {
						s.SetVisibility(global::Game.Components.VisibilityConstraint.GreenScreenMacheen, true);
					} else {
						s.SetVisibility(global::Game.Components.VisibilityConstraint.GreenScreenMacheen, false);
					}
				}
			}

			// special callbacks
			ADDITIONAL_CALLBACKS[_visindex]();
		}

		#endregion

		/// Wrapper class over the dynamic list of handlers
		private class DebugKeyHandler : KeyboardHandler {
			private List<KeyInput> _handlers;

			public DebugKeyHandler(List<KeyInput> handlers) {
				_handlers = handlers;
			}

			/// <summary>
			/// True while any of Q, W, E, A, S or D is held, even though some of these keys also
			/// have bindings here.
			/// </summary>
			static private bool wasCameraMovement {
				get {
					return UnityEngine.Input.GetKey(KeyCode.Q) ||
						UnityEngine.Input.GetKey(KeyCode.W) ||
						UnityEngine.Input.GetKey(KeyCode.E) ||
						UnityEngine.Input.GetKey(KeyCode.A) ||
						UnityEngine.Input.GetKey(KeyCode.S) ||
						UnityEngine.Input.GetKey(KeyCode.D);
				}
			}


			public override Priority priority {
				get {
					// high non-modal dialog level (below log, above most other non-modal stuff)
					return KeyboardHandler.Priority.HighNonModalDialog;
				}
			}

			public override List<KeyInput> keyhandlers {
				get {
					return _handlers;
				}
			}

			/// <summary>
			/// When one of those keys is held, lower-priority handlers do not receive the key
			/// press.
			/// </summary>
			public override Fallthrough fallthrough {
				get {
					// prevent moving focus away while in a debug mode
					// (e.g. create offer box then press a camera movement keybinding)
					return wasCameraMovement ? Fallthrough.Stop : Fallthrough.Continue;
				}
			}

			/// <summary>
			/// Drops the shared key list, so keyhandlers returns null afterwards.
			/// </summary>
			public override void Reset() {
				_handlers = null;
			}
		}

	}
}
