/*
 * Editor panel for the break after a blind level, with three radio choices for its length, a
 * custom-length picker, and move up/down buttons. Radio and picker changes go to the model's
 * UpdateBlindBreak. The move buttons only raise RequestMoveBreakUp or RequestMoveBreakDown for the
 * owner to act on. Every BlindUpdatedEvent calls ShowBreak, which reloads the controls from _blind
 * under the _loading guard so the handlers ignore the changes it makes.
 */
using System;

using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;

namespace BrameVan.BlindsAreUp.Views.ControlViews.Parts.EditSchedule
{
	public partial class XEditBreakView : XLinearLayoutView
	{
		public XEditBreakView(XBlindsModel blindsModel)
			: base("EditBreakView")
		{
			_loading = true;

			_blindsModel = blindsModel;
			_blindsModel.BlindUpdatedEvent += _blindsModel_BlindUpdatedEvent;

			Orientation = XOrientation.Vertical;

			VerticalScrolling = true;

			_heading = Theme.Heading("Break after Level");
			_heading.Margins = new XThickness(0, Theme.HeaderSpaceAbove, 0, 0);
			Add(_heading);

			Add(Theme.LabelDivider("Length of Break:"));

			_breakOptions = new XRadioButtonGroup();
			_breakOptions.CheckedViewChanged += _breakOptions_CheckedViewChanged;

			// Radio indices follow this order: 0 same length, 1 indefinite, 2 custom. ShowBreak
			// and the change handler both rely on it.
			_optSameLengthAsLevel = _breakOptions.Add(AddRadioButton("_optSameLengthAsLevel", "Same Length as Previous Level"));
			_optIndefiniteLength = _breakOptions.Add(AddRadioButton("_optIndefiniteLength", "Indefinite - Timer is Paused"));
			_optCustomLength = _breakOptions.Add(AddRadioButton("_optCustomLength", "Custom Length"));

			// Indented three steps so it sits under the Custom Length option.
			_numericCustomBreakLength = Theme.NumericUpDown("_numericCustomBreakLength", XBlindLists.BreakLengths, 15, Theme.LeftIndent * 3);
			_numericCustomBreakLength.ValueChanged += _numericCustomBreakLength_ValueChanged;
			Add(_numericCustomBreakLength);

			Add(Theme.Divider());

			XView lblMoveBreak = Theme.Label("Move Break:");
			lblMoveBreak.Margins = new XThickness(0, 3, 12, 3);

			_btnMoveUp = new XCustomButton("");
			_btnMoveUp.ImageDrawMethod = XIconDrawMethods.DrawIconAndroidCollapse;
			_btnMoveUp.ImageAlignment = XContentAlignment.MiddleLeft;
			_btnMoveUp.Click += (s, e) =>
			{
				// Does nothing when no one subscribes.
				RequestMoveBreakUp?.Invoke();
			};

			_btnMoveDown = new XCustomButton("");
			_btnMoveDown.ImageDrawMethod = XIconDrawMethods.DrawIconAndroidExpand;
			_btnMoveDown.ImageAlignment = XContentAlignment.MiddleLeft;
			_btnMoveDown.Click += (s, e) =>
			{
				RequestMoveBreakDown?.Invoke();
			};

			XTableLayoutView tableLayout = new XTableLayoutView();
			tableLayout.WidthFillParent = true;
			tableLayout.DefaultCellAlignment = XTableCellAlignment.MiddleRight;
			tableLayout.ColumnCount = 3;

			tableLayout.SetCellView(0, 0, lblMoveBreak);
			tableLayout.SetCellView(0, 1, _btnMoveUp);
			tableLayout.SetCellView(1, 1, _btnMoveDown);

			tableLayout.SetColumnWidths(-1, -1, -2);

			Add(tableLayout);
			Add(Theme.Divider());

			_loading = false;
		}

		public event XVoidMethod RequestMoveBreakUp;
		public event XVoidMethod RequestMoveBreakDown;

		public XBlind Blind
		{
			set
			{
				if (_blind != value)
				{
					_blind = value;
					ShowBreak();
				}
			}
		}

		/// <summary>
		/// Unlike the blind editor, this refresh runs even while _loading is set.
		/// </summary>
		void _blindsModel_BlindUpdatedEvent(object sender, XBlindEventArgs e)
		{
			ShowBreak();
		}

		void ShowBreak()
		{
			SuspendLayout();

			if (_blind != null)
			{
				_loading = true;

				_heading.Text = "Break after Level " + _blind.Level;

				// With no break, the radio selection is left as it was.
				if (_blind.HasBreak)
				{
					if (_blind.BreakLevelIsSameAsLevel)
						_breakOptions.CheckedIndex = 0;
					else if (_blind.BreakLengthIsIndefinite)
						_breakOptions.CheckedIndex = 1;
					else
						_breakOptions.CheckedIndex = 2;
				}

				// The custom picker is shown and loaded only for a custom length.
				_numericCustomBreakLength.Visible = _blind.BreakLengthIsCustom;

				if (_blind.BreakLengthIsCustom)
					_numericCustomBreakLength.Value = _blind.BreakLength;

				// The model decides whether the break can move past the neighbouring levels.
				_btnMoveUp.Enabled = _blindsModel.CanMoveBreakToPreviousLevel(_blind);
				_btnMoveDown.Enabled = _blindsModel.CanMoveBreakToNextLevel(_blind);

				_loading = false;
			}

			ResumeLayout();
		}

		XRadioButtonView AddRadioButton(string name, string text)
		{
			XRadioButtonView radio = new XRadioButtonView(name, text);
			radio.Margins = new XThickness(Theme.LeftIndent, 0, 0, 0);
			Add(radio);
			return radio;
		}

		void _breakOptions_CheckedViewChanged(object sender, EventArgs e)
		{
			if (_loading)
				return;

			// Radio changes are ignored when this level has no break.
			if (!_blind.HasBreak)
				return;

			// Index 0 sends -1 and index 1 sends 0. Index 2 starts the custom length at the
			// level's effective minutes, so a 20-minute level gives a 20-minute break.
			if (_breakOptions.CheckedIndex == 0)
				_blindsModel.UpdateBlindBreak(_blind.Level, true, -1);
			else if (_breakOptions.CheckedIndex == 1)
				_blindsModel.UpdateBlindBreak(_blind.Level, true, 0);
			else if (_breakOptions.CheckedIndex == 2)
				_blindsModel.UpdateBlindBreak(_blind.Level, true, _blindsModel.EffectiveLevelMinutes(_blind.Level));
		}

		void _numericCustomBreakLength_ValueChanged(object sender, EventArgs e)
		{
			if (_loading)
				return;

			_blindsModel.UpdateBlindBreak(_blind.Level, true, (int)_numericCustomBreakLength.Value);
		}
	}
}
