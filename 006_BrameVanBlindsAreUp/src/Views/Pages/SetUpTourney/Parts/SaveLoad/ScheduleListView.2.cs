/*
 * Shows the blind schedules of an XScheduleManager as a selectable list of text items and keeps
 * the SelectedSchedule property and the highlighted item matched both ways. Each item carries its
 * schedule under the "BlindSchedule" key, which is how selection, renaming and lookup find it
 * again. A list change from the manager rebuilds every item, while a schedule info change only
 * renames them. When enabled, a trailing "Show/Hide default settings" item toggles
 * HideInternalSchedules, which rebuilds the list.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.SaveLoad
{
	public partial class ScheduleListView : XListView
	{
		public ScheduleListView(XScheduleManager scheduleManager,
			Boolean hideInternalSchedules = false,
			Boolean showAndHideEnabled = false)
			: base("ScheduleList")
		{
			// Assigned before the properties below, because a HideInternalSchedules change
			// rebuilds the list through OnPropertyChanged and that rebuild reads _scheduleManager.
			_scheduleManager = scheduleManager;
			this.BackColor = Theme.ControlsBackColorDark;
			this.SelectedSchedule = null;
			this.HideInternalSchedules = hideInternalSchedules;
			this.ShowAndHideEnabled = showAndHideEnabled;

			// A list change needs a full rebuild, but an info change only needs the names
			// refreshed, so the existing items and selection stay in place.
			_scheduleManager.ScheduleListChanged += (s, e) => InitScheduleList();
			_scheduleManager.ScheduleInfoChanged += (s, e) => UpdateScheduleList();

			InitScheduleList();
		}

		/// <summary>
		/// Values live in the view's keyed property store, so assigning any of these three reaches
		/// OnPropertyChanged by its name.
		/// </summary>
		public XBlindSchedule SelectedSchedule { get { return this.Get(null as XBlindSchedule, "SelectedSchedule"); } set { this.Set(value, "SelectedSchedule"); } }

		public Boolean HideInternalSchedules { get { return this.Get(false, "HideInternalSchedules"); } set { this.Set(value, "HideInternalSchedules"); } }

		public Boolean ShowAndHideEnabled { get { return this.Get(false, "ShowAndHideEnabled"); } set { this.Set(value, "ShowAndHideEnabled"); } }

		public override void Focus()
		{
			base.Focus();

			this.ScrollSelectedItemIntoView();
		}

		//
		// Events
		//

		#region Events

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if(propertyName == "HideInternalSchedules")
			{
				InitScheduleList();
			}
			else if(propertyName == "SelectedSchedule")
			{
				// Yields null when the schedule is null or not in the list, for example an
				// internal schedule while those are hidden.
				var itemToSelect = FindScheduleListItem(this.SelectedSchedule);
				// Only reselects when the highlighted item differs, so a selection that started
				// from a tap is not applied a second time.
				if(this.SelectedItem != itemToSelect)
				{
					SelectItem(itemToSelect);
				}
			}
		}

		protected override void OnItemSelected(XView view)
		{
			base.OnItemSelected(view);

			if(view == null)
			{
				this.SelectedSchedule = null;
				return;
			}

			// The show/hide view is created once and kept across rebuilds, so comparing the view
			// itself finds it.
			if(view == this._itemShowHide)
			{
				// Show/Hide item was tapped.

				this.HideInternalSchedules = !this.HideInternalSchedules;
			}
			else
			{
				// Reads the tag set in InitScheduleList. An item without that tag gives a null
				// schedule.
				var selectedSchedule = view["BlindSchedule"] as XBlindSchedule;

				this.SelectedSchedule = selectedSchedule;
			}
		}

		#endregion

		//
		// Private
		//

		#region Private


		//
		// Initialization
		//

		private void InitScheduleList()
		{
			this.SuspendLayout();

			this.ChildViews.Clear();

			bool hideInternalSchedules = this.HideInternalSchedules;
			foreach(var schedule in _scheduleManager.Schedules)
			{
				if(hideInternalSchedules && schedule.IsInternalSchedule) continue;

				var itemName = new XTextView();
				itemName.Padding = new XThickness(6, 6);
				itemName.Text = schedule.Name;
				itemName.FontSize = this.DefaultFontSize * 0.8f;
				itemName["BlindSchedule"] = schedule;
				this.AddItem(itemName);

				if(schedule.IsInternalSchedule == false)
				{
					itemName.BackColor = Theme.InternalScheduleBackColor;
					itemName["NormalItemBackColor"] = Theme.InternalScheduleBackColor;
				}
			}

			// Add the "Show/Hide" item.

			if(this.ShowAndHideEnabled == true)
			{
				// The view is reused rather than recreated, which keeps the reference check in
				// OnItemSelected valid after every rebuild.
				if(_itemShowHide == null)
				{
					_itemShowHide = new XTextView();
					_itemShowHide.FontSize = this.DefaultFontSize * 0.8f;
					_itemShowHide.Padding = new XThickness(3, 10);
					_itemShowHide.ForeColor = Color.MediumBlue;
					_itemShowHide["NormalItemBackColor"] = Color.Transparent;
					_itemShowHide.TextAlign = XContentAlignment.MiddleCenter;
				}

				// Reads "Show" while internal schedules are hidden and "Hide" while they are
				// listed.
				_itemShowHide.Text = (this.HideInternalSchedules ? "Show" : "Hide") + " default settings";
				this.AddItem(_itemShowHide);
			}

			this.ResumeLayout();
		}

		private void UpdateScheduleList()
		{
			// Update all item names.

			foreach(var childView in this.ChildViews)
			{
				// The show/hide item has no schedule tag, so its label is left alone.
				var schedule = childView.GetProperty<XBlindSchedule>("BlindSchedule");
				if(schedule != null)
				{
					childView.Text = schedule.Name;
				}
			}
		}

		public XView FindScheduleListItem(XBlindSchedule blindSchedule)
		{
			if(blindSchedule != null)
			{
				foreach(var childView in this.ChildViews)
				{
					var schedule = childView["BlindSchedule"];
					if(schedule == blindSchedule)
					{
						return childView;
					}
				}
			}

			return null;
		}

		#endregion
	}
}
