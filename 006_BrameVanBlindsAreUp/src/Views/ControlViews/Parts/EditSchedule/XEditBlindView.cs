/*
 * Editor panel for one blind level, with a heading plus pickers and checkboxes for small blind,
 * big blind, ante and level length, and an Add Break button. User changes are sent to the model's
 * update methods with the other values taken from _blind. The model's BlindUpdatedEvent calls
 * ShowBlind, which copies _blind back into the controls. _loading is raised during construction,
 * state restore and ShowBlind so that change events from code-driven control updates are ignored
 * and nothing echoes back to the model. The handlers read _blind, so Blind is expected to be set
 * before the controls are used.
 */
using System;

using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;

namespace BrameVan.BlindsAreUp.Views.ControlViews.Parts.EditSchedule
{
	public partial class XEditBlindView : XLinearLayoutView
	{
		public XEditBlindView(XBlindsModel blindsModel)
			: base("EditBlindView")
		{
			_loading = true;

			_blindsModel = blindsModel;
			// Model changes, including ones this view makes, refresh the controls through
			// ShowBlind.
			_blindsModel.BlindUpdatedEvent += _blindsModel_BlindUpdatedEvent;

			SuspendLayout();

			Orientation = XOrientation.Vertical;

			VerticalScrolling = true;

			_heading = Theme.Heading("Blinds Level");
			_heading.Margins = new XThickness(0, Theme.HeaderSpaceAbove, 0, 0);
			Add(_heading);

			_labelSmallBlind = Theme.LabelDivider("_labelSmallBlind", "Small Blind");
			Add(_labelSmallBlind);
			_numericSmallBlind = Theme.NumericUpDown("_numericSmallBlind", XBlindLists.SmallBlindArray, 25);
			_numericSmallBlind.ValueChanged += _numericSmallBlind_ValueChanged;
			Add(_numericSmallBlind);

			_labelBigBlind = Theme.LabelDivider("_labelBigBlind", "Big Blind");
			Add(_labelBigBlind);

			_chkBigBlindTwiceSmallBlind = Theme.Checkbox("2 x Small Blind", false, Theme.LeftIndentHeadings);
			_chkBigBlindTwiceSmallBlind.CheckedChanged += _chkBigBlindTwiceSmallBlind_CheckedChanged;

			Add(_chkBigBlindTwiceSmallBlind);
			_numericBigBlind = Theme.NumericUpDown("_numericBigBlind", XBlindLists.BigBlindArray, 50);
			_numericBigBlind.ValueChanged += _numericBigBlind_ValueChanged;
			Add(_numericBigBlind);

			Add(Theme.Divider());

			_chkAnte = Theme.Checkbox("Ante", false, Theme.LeftIndentHeadings);
			_chkAnte.CheckedChanged += _chkAnte_CheckedChanged;
			Add(_chkAnte);

			_numericAnte = Theme.NumericUpDown("_numericAnte", XBlindLists.AnteArray, 5);
			// Ante may go down to 0.
			_numericAnte.MinValue = 0;
			_numericAnte.ValueChanged += _numericAnte_ValueChanged;
			Add(_numericAnte);

			Add(Theme.Divider());

			_chkChangeLevelLength = Theme.Checkbox("Set Level Length", false, Theme.LeftIndentHeadings);
			_chkChangeLevelLength.CheckedChanged += _chkChangeLevelLength_CheckedChanged;
			Add(_chkChangeLevelLength);

			_numericLevelLength = Theme.NumericUpDown("_numericLevelLength", XBlindLists.LevelLengths, 15);
			_numericLevelLength.ValueChanged += _numericLevelLength_ValueChanged;
			Add(_numericLevelLength);

			_breakButtonLayout = new XLinearLayoutView();
			_breakButtonLayout.WidthFillParent = true;
			_breakButtonLayout.ContentAlignment = XContentAlignment.MiddleCenter;

			_breakButtonLayout.Add(Theme.Divider());
			_btnAddBreak = new XCustomButton("Add Break");
			_btnAddBreak.Click += _btnAddBreak_Click;
			_breakButtonLayout.Add(_btnAddBreak);

			Add(_breakButtonLayout);

			Add(Theme.Divider());

			ResumeLayout();

			_loading = false;
		}

		public override void SaveInstanceState(ISettings state, string objectPath)
		{
			base.SaveInstanceState(state, objectPath);
		}

		public override void RestoreInstanceState(ISettings state, string objectPath)
		{
			// Restored control values are kept out of the model by the _loading guard.
			_loading = true;

			base.RestoreInstanceState(state, objectPath);

			_loading = false;
		}

		public XBlind Blind
		{
			set
			{
				// Refreshes only when a different blind object is assigned.
				if (_blind != value)
				{
					_blind = value;
					ShowBlind();
				}
			}
		}

		void _numericSmallBlind_ValueChanged(object sender, EventArgs e)
		{
			if (_loading)
				return;

			_blindsModel.UpdateBlind(_blind.Level, (int)_numericSmallBlind.Value, _blind.BigBlind, _blind.Ante);
		}

		void _chkBigBlindTwiceSmallBlind_CheckedChanged(object sender, EventArgs e)
		{
			if (_loading)
				return;

			// When checked, -1 is passed as the big blind; when unchecked, the picker's current
			// value is passed. ShowBlind then reads BigBlindIs2xSB to hide or show the picker.
			if (_chkBigBlindTwiceSmallBlind.Checked)
				_blindsModel.UpdateBlind(_blind.Level, _blind.SmallBlind, -1, _blind.Ante);
			else
				_blindsModel.UpdateBlind(_blind.Level, _blind.SmallBlind, (int)_numericBigBlind.Value, _blind.Ante);
		}

		void _numericBigBlind_ValueChanged(object sender, EventArgs e)
		{
			if (_loading)
				return;

			_blindsModel.UpdateBlind(_blind.Level, _blind.SmallBlind, (int)_numericBigBlind.Value, _blind.Ante);
		}

		void _chkAnte_CheckedChanged(object sender, EventArgs e)
		{
			if (_loading)
				return;

			// Checking uses the blind's DefaultAnte; unchecking passes -1, and ShowBlind reads
			// HasAnte back.
			if (_chkAnte.Checked)
				_blindsModel.UpdateBlind(_blind.Level, _blind.SmallBlind, _blind.BigBlind, _blind.DefaultAnte);
			else
				_blindsModel.UpdateBlind(_blind.Level, _blind.SmallBlind, _blind.BigBlind, -1);
		}

		void _numericAnte_ValueChanged(object sender, EventArgs e)
		{
			if (_loading)
				return;

			_blindsModel.UpdateBlind(_blind.Level, _blind.SmallBlind, _blind.BigBlind, (int)_numericAnte.Value);
		}

		void _chkChangeLevelLength_CheckedChanged(object sender, EventArgs e)
		{
			if (_loading)
				return;

			_blindsModel.UpdateBlindLevelLength(_blind.Level, _chkChangeLevelLength.Checked, _numericLevelLength.Value);
		}

		void _numericLevelLength_ValueChanged(object sender, EventArgs e)
		{
			if (_loading)
				return;

			// If the model's update event fires during this call, ShowBlind sees
			// _loadingLevelLength and skips writing LevelLength into the picker that the user is
			// currently changing.
			_loadingLevelLength = true;

			_blindsModel.UpdateBlindLevelLength(_blind.Level, _chkChangeLevelLength.Checked, _numericLevelLength.Value);

			_loadingLevelLength = false;
		}

		void _btnAddBreak_Click(object sender, XViewUIEventArgs e)
		{
			// Turns on a break after this level using the blind's current BreakLength; this
			// handler has no _loading check.
			_blindsModel.UpdateBlindBreak(_blind.Level, true, _blind.BreakLength);
		}

		void _blindsModel_BlindUpdatedEvent(object sender, XBlindEventArgs e)
		{
			if (_loading)
				return;

			ShowBlind();
		}

		void ShowBlind()
		{
			SuspendLayout();

			if (_blind != null)
			{
				// Stops the value writes below from re-entering the change handlers.
				_loading = true;

				_heading.Text = "Blinds Level " + _blind.Level;

				_numericSmallBlind.Value = _blind.SmallBlind;

				_chkBigBlindTwiceSmallBlind.Checked = _blind.BigBlindIs2xSB;
				_numericBigBlind.Value = _blind.BigBlindAmount;
				// In 2x small blind mode the big blind picker is both disabled and hidden.
				_numericBigBlind.Enabled = !_blind.BigBlindIs2xSB;
				_numericBigBlind.Visible = !_blind.BigBlindIs2xSB;

				_chkAnte.Checked = _blind.HasAnte;
				_numericAnte.Value = _blind.AnteAmount;
				_numericAnte.Enabled = _blind.HasAnte;
				_numericAnte.Visible = _blind.HasAnte;

				_chkChangeLevelLength.Checked = _blind.HasLevelLength;
				_numericLevelLength.Visible = _blind.HasLevelLength;
				// The length value is written only when the level has its own length and the user
				// is not editing it.
				if (!_loadingLevelLength && _blind.HasLevelLength)
					_numericLevelLength.Value = _blind.LevelLength;

				// Offered only when the level has no break and is not the last, so with 10 levels
				// it is hidden at level 10.
				_breakButtonLayout.Visible = !_blind.HasBreak && _blind.Level < _blindsModel.LevelCount;

				_loading = false;
			}

			ResumeLayout();
		}

	}
}
