using System;
using System.Collections.Generic;
using System.Text;
using Game.UI.Popups;
using Game.UI.Session.Ada;
using Game.Session.Entities;
using Game.Session.Input;
using MideTra.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Session.InfoDialogs
{
	/// <summary>
	/// A wrapper around the HUD Info dialogue - show info of a certain Entity.
	/// </summary>
	public abstract class EntityInfoDialog : BaseDialog, ICancelableHudDialog
	{
		public EntityInfoDialog(bool updateEverySecond, bool silent = false) : base(silent)
		{
			_updateEverySecond = updateEverySecond;
		}

		/// <summary>
		/// Sets the entity and shows the dialog.  Used when showing a new instance of this type.
		/// </summary>
		public void Show(Entity e)
		{
			SetEntity(e);
			Show();
			
			// If this dialog does not show anything then _go can be null here.
			// This could happen when trying to show info for agent that failed to spawn in the gamebrain for example.
			if (_go != null)
			{
				RefreshContents();
			}
		}

		public override void OnShow()
		{
			base.OnShow();
			
			// Registered on show and removed on hide so hidden dialogs do not keep a tick
			// listener.
			Game.ctx.clock.onClockTick.Add(OnClockTick);
			RefreshContents();
		}

		public override void OnHide()
		{
			Game.ctx.clock.onClockTick.Remove(OnClockTick);
			
			base.OnHide();
		}

		/// <summary>
		/// The UI must update every second to maintain an up-to-date readout.
		/// </summary>
		protected virtual void OnClockTick(float before, float after)
		{
			// Refreshes only when the whole-second part changes, e.g. 4.9 to 5.1 refreshes, 5.1 to
			// 5.8 does not.
			if (_updateEverySecond && showing && (int)before != (int)after)
			{
				RefreshContents();
			}
		}

		protected void SetEntity(Entity e)
		{
			// Stores the id, not the entity, so a deleted entity resolves to null through
			// GetEntity; id 0 means none.
			_eid = (e == null) ? 0 : e.id;
		}

		protected Entity GetEntity()
		{
			return (_eid == 0) ? null : Game.ctx.entityman.Find(_eid);
		}

		public int GetEid()
		{
			return _eid;
		}

		protected string MakeMultilineString(IEnumerable<string> lines)
		{
			StringBuilder sb = StringBuilderPool.Instance.Allocate();
			foreach (string line in lines)
			{
				// Null lines become empty lines, so the line count still matches the input.
				sb.Append((line == null) ? string.Empty : line);
				sb.Append("\n");
			}

			return StringBuilderPool.Instance.ProduceValueAndFree(sb);
		}

		protected void OnEvictButton()
		{
			Entity entity = GetEntity();
			// if we are able to place item as blueprint, we shoud be able to evict it as well
			if (entity == null || entity.components.placement == null)
			{
				Logger.Warning("Missing entity or placement component during eviction: " + entity?.GetUniqueName());
				return;
			}

			entity.components.placement.DeleteEntity(false);
		}

		protected void OnRelocateButton()
		{
			Entity entity = GetEntity();
			if (entity == null) return;
			Game.serv.input.Replace(new RelocateEntityInputMode(entity, null));
		}

		protected void OnAdaButton()
		{
			Entity entity = GetEntity();
			if (entity != null && entity.config.closet != null)
			{
				AdaReport.Show(AdaReport.Type.Utilities);
			}
			else
			{
				AdaReport.Show(AdaReport.Type.BudgetOverview);
			}
		}

		public bool CanCancel()
		{
			return true;
		}

		public virtual void OnCancel()
		{
			Game.ctx.board.DoDeselectAll();

			if (showing)
			{
				// Hiding is deferred a frame, after the deselect above has run.
				Game.serv.sequencer.CallNextFrame(() => { Hide(); });
			}
		}

		protected bool _updateEverySecond = true;
		protected int _eid;
		protected abstract void RefreshContents();
	}
}
