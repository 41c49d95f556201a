/*
 * Lets the user edit a league points system held in a PointsSystemData object. PointsSystemView is
 * a table of settings rows whose private Edit* properties mirror fields of the assigned data;
 * binding callbacks copy each edit back into the data unless a load is in progress. One reserved
 * row holds either the list editor or the formula editor, chosen by the data's PointsSystemType
 * and swapped whenever that property changes. PointsListEditView builds fifty hidden rows once,
 * each with a position label, points box, add button and delete button. It shows as many rows as
 * the points list has entries, commits a box's value when the box loses focus, and passes add and
 * delete clicks to the data object.
 */
using BrameVan.BlindsAreUp.Features.League.Data;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using XLib;
using XLib.Views;
using XLib.Drawing;
using System.Linq;
using System.Drawing;

namespace BrameVan.BlindsAreUp.Features.League.Views.PointsSystem
{
	public class PointsListEditView : PointsBaseEditView
	{
		/// <summary>
		/// Caps how many rows are built; a longer points list shows only its first 50 entries,
		/// because of the Math.Min in UpdatePointsTable.
		/// </summary>
		private const int MaximumFinishPosition = 50;

		/// <summary>
		/// Created on first use by UpdatePointsTableDelayed and reused after that; it runs
		/// UpdatePointsTable on the UI thread after a delay of 200.
		/// </summary>
		private XDelayedTask _delayedUpdatePointsTable;
		/// <summary>
		/// Set true only while UpdatePointsTable rewrites the rows.
		/// </summary>
		private bool _inSync = false;
		/// <summary>
		/// These four lists are parallel: index n holds the controls for finish position n + 1, and
		/// OnClick relies on that when it maps a clicked button back to a position with IndexOf.
		/// </summary>
		private readonly List<XView> _positionLabels = new List<XView>();
		private readonly List<XTextEditView> _editBoxes = new List<XTextEditView>();
		private readonly List<XView> _addButtons = new List<XView>();
		private readonly List<XView> _deleteButtons = new List<XView>();

		/// <summary>
		/// If no points system has been assigned when the delayed refresh runs, UpdatePointsTable
		/// returns without doing anything.
		/// </summary>
		public PointsListEditView()
		{
			CreatePointsTable();
			UpdatePointsTableDelayed();
		}

		/// <summary>
		/// Every row is created up front and hidden; UpdatePointsTable later shows or hides rows by
		/// toggling Visible rather than adding or removing views.
		/// </summary>
		void CreatePointsTable()
		{
			DefaultCellAlignment = XContentAlignment.MiddleCenter;

			var font = this.Font;

			SetCellView(0, 0, Theme2.CenterText("Position"), XContentAlignment.MiddleCenter);
			SetCellView(0, 1, Theme2.CenterText("Points"), XContentAlignment.MiddleCenter);
			SetCellView(0, 2, Theme2.CenterText("New"), XContentAlignment.MiddleCenter);
			SetCellView(0, 3, Theme2.CenterText("Delete"), XContentAlignment.MiddleCenter);

			// Sets each box's minimum width to the measured width of a sample large value in this
			// view's font, so values of that size fit.
			var minimumEditWidth = XPlatform.MeasureText(font, " 999,999.99 ", multiline: false).Width;

			for (int n = 0; n < MaximumFinishPosition; ++n)
			{
				// Row 0 holds the headers, so for n = 0 the controls go in table row 1 and edit
				// finish position 1.
				int row = 1 + n;
				int finishPosition = n + 1;

				var positionLabel = new XTextView(finishPosition.ToString()) { Visible = false };
				var editPoints = new XTextEditView("") { Visible = false };
				editPoints.MinimumContentWidth = minimumEditWidth;
				editPoints.TextAlign = XContentAlignment.MiddleRight;
				editPoints.InputType = XTextEditInputType.NumberWithDecimals;
				editPoints.BordersAll = 1;
				editPoints.BackColor = System.Drawing.Color.White;
				editPoints.Padding = new XThickness(6, 3);
				editPoints.Margins = new XThickness(0, 3);

				var buttonAdd = new XCustomButton("") { Visible = false };
				buttonAdd.Image = XLib.Drawing.XBitmap.FromResource(GetType().Assembly, "ic_add_black_36dp.png");
				buttonAdd.Padding = new XThickness(12, 0);
				buttonAdd.Margins = new XThickness(18, 3);
				buttonAdd.FontSize *= 0.9f;

				var buttonDelete = new XCustomButton(" X ") { Visible = false };
				buttonDelete.ForeColor = Color.DarkRed;
				buttonDelete.PaddingAll = 3;
				buttonDelete.Margins = new XThickness(18, 3);
				buttonDelete.FontSize *= 0.75f;

				editPoints["FinishPosition"] = finishPosition;
				buttonAdd["FinishPosition"] = finishPosition;
				buttonDelete["FinishPosition"] = finishPosition;

				SetCellView(row, 0, positionLabel);
				SetCellView(row, 1, editPoints);
				SetCellView(row, 2, buttonAdd, XContentAlignment.MiddleCenter);
				// Position 1 gets no delete button in the table, so the first entry can't be
				// removed from here. Its button is still created and stored, which keeps index n
				// aligned across all four lists.
				if (finishPosition > 1)
					SetCellView(row, 3, buttonDelete, XContentAlignment.MiddleCenter);

				_positionLabels.Add(positionLabel);
				_editBoxes.Add(editPoints);
				_addButtons.Add(buttonAdd);
				_deleteButtons.Add(buttonDelete);

				// editPoints and finishPosition are declared inside the loop, so each row's
				// callback captures its own box and position.
				editPoints.Bind("Focused", () => OnEditPointsFocusedChanged(editPoints, finishPosition));
			}
		}

		/// <summary>
		/// Refreshes right away rather than through the delayed task whenever a different data
		/// object is assigned.
		/// </summary>
		protected override void OnPointsSystemChanged()
		{
			base.OnPointsSystemChanged();
			UpdatePointsTable();
		}

		/// <summary>
		/// Any property change on the data redraws the whole table, so an insert or delete made
		/// through OnClick shows up here.
		/// </summary>
		protected override void OnPointsSystemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnPointsSystemPropertyChanged(sender, e);
			UpdatePointsTable();
		}

		void OnEditPointsFocusedChanged(XTextEditView editPoints, int finishPosition)
		{
			if (!XLog.AssertArgumentNotNull(editPoints, "editPoints", "OnEditPointsFocusedChanged"))
				return;
			if (!XLog.Assert(finishPosition >= 1 && finishPosition <= MaximumFinishPosition, "OnEditPointsFocusedChanged", "OnEditPointsFocusedChanged"))
				return;
			if (!XLog.AssertNotNull(_pointsSystem, "_pointsSystem", "OnEditPointsFocusedChanged"))
				return;

			// Only the loss of focus commits a value, so nothing is written to the data while the
			// user is still typing.
			if (editPoints.Focused)
				return;

			if (!editPoints.Visible)
				return;

			// Positions past the end of the current list are ignored, so a box whose row has just
			// been deleted can't write past the list.
			if (finishPosition > _pointsSystem.PointsList.Count)
				return;

			// Text that doesn't parse is committed as 0; for example, "abc" sets the position's
			// points to 0.
			if (!float.TryParse(editPoints.Text, out float value))
				value = 0f;

			// When SetPoints rejects the value, the box is reset to the stored value for that
			// position, formatted by the data object.
			if (!_pointsSystem.SetPoints(finishPosition, value))
				editPoints.Text = _pointsSystem.GetFormattedPointsForPosition(finishPosition, false);
		}

		/// <summary>
		/// Add and delete buttons are identified by reference through their index in the parallel
		/// lists; clicks on other views fall through to the base handler.
		/// </summary>
		protected override void OnClick(XViewUIEventArgs a)
		{
			if (!XLog.AssertNotNull(_pointsSystem, "_pointsSystem", "OnClick"))
				return;
			try
			{
				var view = a.OriginatingView;

				int index = _addButtons.IndexOf(view);
				if (index != -1)
				{
					// Clicking add on the row at index 0 asks the data to insert after position 1.
					// The new entry is position 2, whose box is at index 1, so that box gets
					// focus.
					if (_pointsSystem.AddPointsAfterPosition(index + 1))
					{
						// On the last row (index 49) there is no box after it, so the assert fails
						// and focus is not moved.
						if (XLog.Assert(index + 1 < _editBoxes.Count, "OnClick", "OnClick"))
						{
							_editBoxes[index + 1].Focus();
						}
					}

					// A handled click returns here and skips base.OnClick. When an exception is
					// thrown, it is logged and the click still reaches the base handler.
					return;
				}

				index = _deleteButtons.IndexOf(view);
				if (index != -1)
				{
					// Index 0 maps to position 1, whose delete button is never placed in the
					// table, so deletes normally start at position 2.
					_pointsSystem.DeletePointsAtPosition(index + 1);
					return;
				}
			}
			catch(Exception e)
			{
				XLog.Error(e);
			}

			base.OnClick(a);
		}

		void UpdatePointsTableDelayed()
		{
			if (_delayedUpdatePointsTable == null)
				_delayedUpdatePointsTable = new XDelayedTask(UpdatePointsTable, 200, runOnUIThread: true);
			_delayedUpdatePointsTable.Start();
		}

		void UpdatePointsTable()
		{
			var pointsSystem = _pointsSystem;

			// Formula-based systems leave the rows as they are; this table is only shown for
			// list-based systems.
			if (pointsSystem == null || !pointsSystem.PointsSystemType.Equals(PointsSystemType.PointsList))
				return;

			_inSync = true;
			// Layout is suspended while up to fifty rows change, so the changes are applied as one
			// batch when ResumeLayout runs.
			SuspendLayout(null);

			int visibleRowsCount = Math.Min(pointsSystem.PointsList.Count, MaximumFinishPosition);
			// An empty list gets a single 0 entry added directly to the data, so there is always
			// at least one row to edit.
			if (visibleRowsCount == 0)
			{
				pointsSystem.PointsList.Add(0);
				visibleRowsCount = 1;
			}

			for (int n = 0; n < MaximumFinishPosition; ++n)
			{
				int finishPosition = n + 1;

				var positionLabel = _positionLabels[n];
				var editPoints = _editBoxes[n];
				var buttonAdd = _addButtons[n];
				var buttonDelete = _deleteButtons[n];

				bool visible;
				// With three entries, positions 1 to 3 show their formatted points, and positions
				// 4 to 50 are hidden and their text cleared.
				if (finishPosition <= visibleRowsCount)
				{
					visible = true;
					editPoints.Text = pointsSystem.FormatPoints(pointsSystem.PointsList[n], false);
				}
				else
				{
					visible = false;
					editPoints.Text = "";
				}

				positionLabel.Visible = visible;
				editPoints.Visible = visible;
				buttonAdd.Visible = visible;
				buttonDelete.Visible = visible;
			}

			ResumeLayout(null);
			_inSync = false;
		}
	}

	public class PointsSystemView : XTableLayoutView
	{
		/// <summary>
		/// Rows are numbered by n as sections are added: type selector 0, editor slot 1, divider 2,
		/// decimal places 3, first knockout 4, best results 5 and 6, tiebreaker 7 and 8. The two
		/// sections that take ref n fill two rows each.
		/// </summary>
		public PointsSystemView()
		{
			int n = 0;

			AddSection_SystemTypeSelection(n++);

			RowPointsEditView = n++;
			CreatePointsEditViews();

			SetCellView(n++, 0, Theme2.Divider() as XView);

			AddSection_DecimalPlaces(n++);
			AddSection_UsePlayersFirstKnockout(n++);
			AddSection_UsePlayersBestResults(ref n);
			AddSection_PointsTieBreaker(ref n);

			// The BindAndRunNow callbacks above have already run once with _pointsSystem null;
			// from now on, each assignment to PointsSystem loads the data through
			// OnPointsSystemChanged.
			Bind("PointsSystem", OnPointsSystemChanged);
		}

		PointsSystemType EditPointsSystemType
		{
			// Reads the stored value, falling back to PointsList when none has been set.
			get { return Get<PointsSystemType>(PointsSystemType.PointsList); }
			set { Set(value); }
		}

		int EditDecimalPlaces
		{
			get { return GetInt(0); }
			set { Set(value); }
		}

		bool EditUsePlayersFirstKnockout
		{
			get { return GetBool(); }
			set { Set(value); }
		}

		bool EditUsePlayersBestResults
		{
			get { return GetBool(); }
			set { Set(value); }
		}

		int EditNumberOfPlayersBestResults
		{
			get { return GetInt(); }
			set { Set(value); }
		}

		bool EditUsePointsTiebreaker
		{
			get { return GetBool(); }
			set { Set(value); }
		}

		PointsTiebreakerType EditPointsTiebreakerType
		{
			get { return Get<PointsTiebreakerType>(PointsTiebreakerType.FinishPositions); }
			set { Set(value); }
		}

		public PointsSystemData PointsSystem
		{
			get { return Get<PointsSystemData>(null); }
			set { Set(value); }
		}

		/// <summary>
		/// True while OnPointsSystemChanged copies data values into the Edit* properties, so their
		/// callbacks don't write those same values back into the data.
		/// </summary>
		bool _loading = false;

		void AddSection_SystemTypeSelection(int n)
		{
			var label = new XTextView("Define points using: ");
			var radioList = new XRadioButtonView("List");
			var radioFormula = new XRadioButtonView("Formula");

			var table = new XTableLayoutView();
			table.Margins = table.Margins.WithLeftSetTo(15);

			int column = 0;
			table.SetCellView(0, column++, label);
			table.SetCellView(0, column++, radioList);
			table.SetCellView(0, column++, radioFormula);

			// The converter maps the radio buttons' checked index to PointsSystemType, and the
			// group is bound two-way to EditPointsSystemType.
			var group = new XRadioButtonGroup(new XEnumIntConverter(typeof(PointsSystemType)));
			group.AddRadioButtonsFrom(table);
			group.BindToSource("CheckedIndexEnum", this, "EditPointsSystemType");

			BindAndRunNow("EditPointsSystemType", () =>
			{
				if (_loading || _pointsSystem == null)
					return;

				_pointsSystem.PointsSystemType = EditPointsSystemType;
			});

			SetCellView(n, 0, table);
		}

		PointsListEditView _pointsListView;
		PointsFormulaEditView _pointsFormulaView;

		void CreatePointsEditViews()
		{
			_pointsListView = new PointsListEditView();
			_pointsListView.Margins = _pointsListView.Margins.WithLeftSetTo(15);

			_pointsFormulaView = new PointsFormulaEditView();
			_pointsFormulaView.Margins = _pointsFormulaView.Margins.WithLeftSetTo(15);
		}

		void AddSection_DecimalPlaces(int n)
		{
			int[] values = { 0, 1, 2, 3, 4 };
			var picker = Theme2.NumericUpDownInt(values, this, "EditDecimalPlaces");
			picker.ValueTextAlign = XContentAlignment.MiddleCenter;

			var table = new XTableLayoutView();
			table.SetCellView(0, 0, Theme2.CenterText("Decimal Places:"), XContentAlignment.MiddleCenter);
			table.SetCellView(0, 1, picker);
			table.Margins = new XThickness(15, 6, 6, 6);

			SetCellView(n, 0, table, XContentAlignment.MiddleLeft);

			BindAndRunNow("EditDecimalPlaces", () =>
			{
				if (_loading || _pointsSystem == null)
					return;

				_pointsSystem.PointsDecimalPlaces = EditDecimalPlaces;
			});
		}

		void AddSection_UsePlayersFirstKnockout(int n)
		{
			var checkbox = Theme2.Checkbox("Use Finish Position where player was first knocked out", this, "EditUsePlayersFirstKnockout");

			SetCellView(n, 0, checkbox, XContentAlignment.MiddleLeft);

			BindAndRunNow("EditUsePlayersFirstKnockout", () =>
			{
				if (_loading || _pointsSystem == null)
					return;

				_pointsSystem.UsePlayersFirstKnockout = EditUsePlayersFirstKnockout;
			});
		}

		void AddSection_UsePlayersBestResults(ref int n)
		{
			var checkbox = Theme2.Checkbox("Use player's best results", this, "EditUsePlayersBestResults");
			checkbox.Margins = checkbox.Margins.WithBottomSetTo(0);
			checkbox.Padding = checkbox.Padding.WithBottomSetTo(0);
			var label = Theme2.CenterText("Number of best results:");
			label.Padding = label.Padding.WithTopSetTo(0);
			// Set before the picker is created and bound, so the picker starts at 1, inside its 1
			// to 99 range.
			EditNumberOfPlayersBestResults = 1;
			var numeric = Theme2.NumericUpDownInt(minValue: 1, maxValue: 99, increment: 1, this, "EditNumberOfPlayersBestResults");
			numeric.ValueTextAlign = XContentAlignment.MiddleCenter;
			numeric.Padding = numeric.Padding.WithTopSetTo(0);

			var table = new XTableLayoutView();
			table.Margins = new XThickness(48, 0, 6, 3);
			table.SetCellView(0, 0, label, XContentAlignment.MiddleCenter);
			table.SetCellView(0, 1, numeric);

			SetCellView(n++, 0, checkbox, XContentAlignment.MiddleLeft);
			SetCellView(n++, 0, table, XContentAlignment.MiddleLeft);

			BindAndRunNow("EditUsePlayersBestResults", () =>
			{
				// Visibility is updated before the _loading guard, so the label and picker also
				// follow values loaded from the data.
				label.Visible = EditUsePlayersBestResults;
				numeric.Visible = EditUsePlayersBestResults;

				if (_loading || _pointsSystem == null)
					return;

				// Turning the option on also writes the current count, so the data gets both
				// values together.
				_pointsSystem.UsePlayersBestResults = EditUsePlayersBestResults;
				_pointsSystem.NumberOfPlayersBestResults = EditNumberOfPlayersBestResults;
			});

			BindAndRunNow("EditNumberOfPlayersBestResults", () =>
			{
				if (_loading || _pointsSystem == null)
					return;

				_pointsSystem.NumberOfPlayersBestResults = EditNumberOfPlayersBestResults;
			});
		}

		void AddSection_PointsTieBreaker(ref int n)
		{
			var checkbox = Theme2.Checkbox("Split league positions when points are tied", this, "EditUsePointsTiebreaker");

			var labelText = "League points tiebreaker:";
			var label = Theme2.CenterText(labelText);
			label.Padding = label.Padding.WithTopSetTo(0);
			if (XView.IsAndroid)
				label.Margins = label.Margins.WithLeftSetTo(3);

			var combo = new XOptionPicker<PointsTiebreakerType>
			{
				Caption = "League Points Tiebreaker",
				Description = "When multiple players have the same number of league points, use one of the following methods to decide the league positions:",
			};
			combo.AddOption(PointsTiebreakerType.FinishPositions, "Finish positions", "Most number of wins, then most 2nd places, 3rd places, etc., otherwise tied.");
			combo.AddOption(PointsTiebreakerType.FewestGamesThenFinishPositions, "Fewest games, then finish positions", "Fewest number of games played, then most number of wins, 2nd places, 3rd places, etc., otherwise tied.");

			combo.BindToSource("SelectedOptionId", this, "EditPointsTiebreakerType");

			var tableCombo = new XTableLayoutView();
			tableCombo.SetCellView(0, 0, label, XContentAlignment.MiddleLeft);
			tableCombo.SetCellView(0, 1, combo, XContentAlignment.MiddleLeft);
			tableCombo.SetColumnWidths(-1f, -2f);
			// Indents the tiebreaker row 3 past the checkbox's left margin.
			tableCombo.Margins = new XThickness(checkbox.Margins.Left + 3, 0, 3, 0);

			SetCellView(n++, 0, checkbox, XContentAlignment.MiddleLeft);
			SetCellView(n++, 0, tableCombo, XContentAlignment.MiddleLeft);


			BindAndRunNow("EditUsePointsTiebreaker", () =>
			{
				if (_loading || _pointsSystem == null)
					return;

				_pointsSystem.UsePointsTiebreaker = EditUsePointsTiebreaker;
			});

			BindAndRunNow("EditPointsTiebreakerType", () =>
			{
				if (_loading || _pointsSystem == null)
					return;

				_pointsSystem.PointsTiebreakerType = EditPointsTiebreakerType;
			});
		}

		/// <summary>
		/// Kept separately from the PointsSystem property so the previous object is still known and
		/// can be unsubscribed when a new one is assigned.
		/// </summary>
		PointsSystemData _pointsSystem;

		void OnPointsSystemChanged()
		{
			_loading = true;

			// Unsubscribes from the previous object first, so its later changes no longer drive
			// this view.
			if (_pointsSystem != null)
				_pointsSystem.PropertyChanged -= _pointsSystem_PropertyChanged;

			_pointsSystem = this.PointsSystem;

			// Both editors receive the same object even though only one of them is shown at a
			// time.
			_pointsListView.PointsSystem = _pointsSystem;
			_pointsFormulaView.PointsSystem = _pointsSystem;

			if (_pointsSystem != null)
			{
				_pointsSystem.PropertyChanged += _pointsSystem_PropertyChanged;

				EditPointsSystemType = _pointsSystem.PointsSystemType;
				EditDecimalPlaces = _pointsSystem.PointsDecimalPlaces;

				EditUsePlayersFirstKnockout = _pointsSystem.UsePlayersFirstKnockout;

				EditUsePlayersBestResults = _pointsSystem.UsePlayersBestResults;
				EditNumberOfPlayersBestResults = _pointsSystem.NumberOfPlayersBestResults;
				// Raised again after the count is loaded; because _loading is still true, this
				// only refreshes the label and picker visibility.
				NotifyPropertyChanged("EditUsePlayersBestResults");

				EditUsePointsTiebreaker = _pointsSystem.UsePointsTiebreaker;
				EditPointsTiebreakerType = _pointsSystem.PointsTiebreakerType;
			}

			UpdatePointsEditView();

			_loading = false;
		}

		/// <summary>
		/// The row reserved in the constructor, where one of the two editors or nothing is placed.
		/// </summary>
		readonly int RowPointsEditView;

		void _pointsSystem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!XLog.AssertNotNull(_pointsSystem, "_pointsSystem", "_pointsSystem_PropertyChanged"))
				return;

			// Only a type change is handled here; other data changes don't update the Edit*
			// properties.
			if (e.PropertyName == ("PointsSystemType"))
				OnPointsSystemTypeChanged();
		}

		void OnPointsSystemTypeChanged()
		{
			UpdatePointsEditView();

			// Keeps the radio selection in step when the type is changed outside this view. During
			// a load it is skipped, because OnPointsSystemChanged sets the value itself.
			if (!_loading && _pointsSystem != null)
				EditPointsSystemType = _pointsSystem.PointsSystemType;
		}

		/// <summary>
		/// Puts the editor that matches the current type into the reserved row. The row is left
		/// empty when there is no data or the type is neither of the two handled values.
		/// </summary>
		void UpdatePointsEditView()
		{
			if (_pointsSystem == null)
			{
				SetCellView(RowPointsEditView, 0, null);
			}
			else if (_pointsSystem.PointsSystemType.Equals(PointsSystemType.PointsList))
			{
				SetCellView(RowPointsEditView, 0, _pointsListView, XContentAlignment.MiddleLeft);
			}
			else if (_pointsSystem.PointsSystemType == (PointsSystemType.PointsFormula))
			{
				SetCellView(RowPointsEditView, 0, _pointsFormulaView, XContentAlignment.MiddleLeft);
			}
			else
			{
				SetCellView(RowPointsEditView, 0, null);
			}
		}
	}
}
