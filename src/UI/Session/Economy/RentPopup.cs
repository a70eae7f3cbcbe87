using System;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Sim;
using Game.Util;
using Game.UI.MouseOvers;
using Game.UI.Popups;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Game.UI.Session.Economy {
	/// <summary>
	/// Edits rent multipliers on a copy; changes reach the economy only after confirmation, which
	/// then locks them.
	/// </summary>
	public class RentPopup : BasePopup {
		Transform _sliders;

		RentMultipliers _tempMultipliers;
		bool _dirty = false;

		override protected bool _dontHide => true;

		override protected GameObject CreateAndAttachGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.RentPopup, UIUtil.FindCanvas());
		}

		override protected void InitializeGameObject() {
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(Close);

			_sliders = UIUtil.GetChild(_go, "Panel/Sliders").transform;

			Game.serv.mouseovers.Register(MouseOverType.RentPopupMouseover, new RentPopupMouseover());

			UIUtil.GetTextMesh(_go, "Panel/Title").text = Loc.Get("budget.rent.title");
			UIUtil.GetTextMesh(_go, "Panel/Description").text = Loc.Get("budget.rent.description");

			var truemultipliers = Game.ctx.sim.economy.GetRentMultipliersUnsafe();

			_tempMultipliers = new RentMultipliers();
			// Sliders bind to the copy, so moving them changes nothing until OnOkay copies it
			// back.
			truemultipliers.CopyTo(_tempMultipliers);

			// The lock-time hint over the sliders shows only when the rates are already locked.
			_sliders.parent.GetComponent<MouseOverTrigger>().enabled = truemultipliers.Locked;

			InitSlider(0, _tempMultipliers, RentMultipliers.Type.Offices, "budget.rent.offices");
			InitSlider(1, _tempMultipliers, RentMultipliers.Type.Restaurants, "budget.rent.rest");
			InitSlider(2, _tempMultipliers, RentMultipliers.Type.Retail, "budget.rent.retail");
			InitSlider(3, _tempMultipliers, RentMultipliers.Type.Apartments, "budget.rent.apts");

			RefreshContents();
		}

		override protected void ReleaseGameObject() {
			foreach (Transform slider in _sliders) { ReleaseSlider(slider.gameObject); }
			_sliders = null;
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.RemoveAllListeners();
			Game.serv.mouseovers.Unregister(MouseOverType.RentPopupMouseover);
		}

		public void RefreshContents() {
			UpdateBudgetDescription();
		}
		
		void UpdateBudgetDescription() {
			var econ = "";
			econ += Loc.Get("econ.name.header", "info", Game.ctx.sim.economy.GetEconStateName());

			UIUtil.GetTextMesh(_go, "Panel/Economy Text").text = econ;
		}

		void InitSlider(int index, RentMultipliers multipliers, RentMultipliers.Type type, string lockey) {
			var slider = _sliders.GetChild(index).gameObject;
			var slidercomp = UIUtil.GetChild(slider, "Slider").GetComponent<Slider>(); 
			UIUtil.GetTextMesh(slider, "Text Left").text = Loc.Get(lockey);
			var val = multipliers.Get(type);
			// Setting the value before adding the listener keeps the initial assignment from
			// marking the popup dirty.
			SliderUtils.SetRangedValue(slidercomp, val, RentMultipliers.RANGE);
			UIUtil.GetTextMesh(slider, "Text Right").text = Loc.Percentage(val);
			// Locked rates get no listener at all, so _dirty stays false and Close needs no
			// prompt.
			if (multipliers.Locked) {
				slidercomp.interactable = false;
			} else {
				slidercomp.onValueChanged.AddListener(delegate (float sliderval) {
					var rangedval = SliderUtils.GetRangedValue(slidercomp, RentMultipliers.RANGE);
					multipliers.Set(type, rangedval);
					UIUtil.GetTextMesh(slider, "Text Right").text = Loc.Percentage(rangedval);
					_dirty = true;
				});
			}
		}

		void ReleaseSlider(GameObject slider) {
			UIUtil.GetChild(slider, "Slider").GetComponent<Slider>().onValueChanged.RemoveAllListeners();
		}

		/// <summary>
		/// With unsaved changes, closing first asks to confirm; both answers clear _dirty, then
		/// call Close again to actually remove the popup.
		/// </summary>
		public override void Close() {
			if (_dirty) {
				PromptAndFlush();
			} else {
				Game.serv.dialogs.RemovePopup(this);
			}
		}

		void PromptAndFlush() {
			var prompt = Loc.Get("budget.rent.prompttext", "timelength", 48);
			OkCancelPopup.Show(prompt, OnOkay, OnCancel);
		}

		void OnOkay() {
			var truemultipliers = Game.ctx.sim.economy.GetRentMultipliersUnsafe();
			_tempMultipliers.CopyTo(truemultipliers);
			// Confirming locks the rates; later openings show disabled sliders.
			truemultipliers.Lock();
			_dirty = false;
			Close();
		}

		void OnCancel() {
			_dirty = false;
			Close();
		}
	}
}
