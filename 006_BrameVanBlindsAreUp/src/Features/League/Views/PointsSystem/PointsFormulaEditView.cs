/*
 * Edits the points formula of a league points system. Text typed into a bound edit box is checked
 * through a delayed task and written back to the points system only when it passes, with a status
 * line shown under the box. A collapsible example table evaluates the formula for finish positions
 * 1 to 12 against a chosen season game and shows each variable's value beside the points. The
 * example game is picked in a dialog that is built on first use, and it falls back to the last
 * season game whenever the current choice is no longer in the season. A help dialog listing the
 * formula variables, functions and operators is built once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Views.Parts;
using BrameVan.BlindsAreUp.Resources;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.League.Views.PointsSystem
{
	public class PointsFormulaEditView : PointsBaseEditView
	{
		/// <summary>
		/// While true, the property-change handler and both formula-update methods return at once
		/// without doing anything.
		/// </summary>
		private bool _loading;

		/// <summary>
		/// Reused across checks; CheckPointsFormula fills it, and only its first message is shown
		/// to the user.
		/// </summary>
		private readonly List<string> _errors;

		private readonly XDialogBox _formulaHelpDialog;

		private XTableLayoutView _examplePointsTable;

		/// <summary>
		/// Null until CreateSelectExampleGameDialog first runs, which also creates
		/// _selectExampleGameMessage and _gamesListViewAdapter.
		/// </summary>
		private XDialogBox _selectExampleGameDialog;

		private XTextView _selectExampleGameMessage;

		/// <summary>
		/// Item source for the game-selection list; its contents are replaced with the season games
		/// each time the dialog opens.
		/// </summary>
		private readonly XCollection<GameHistoryData> _gamesCollection;

		private XListViewAdapter<GameHistoryData> _gamesListViewAdapter;

		/// <summary>
		/// Created on the first non-blank edit and started again after each later one, so checking
		/// and saving go through this task instead of running directly on each change.
		/// </summary>
		private XDelayedTask _delayedUpdateSeasonPointsFormula;

		/// <summary>
		/// Stored through named Get/Set so that bindings react to it; the name string must match
		/// the names used in Bind and in Theme2.EditBox.
		/// </summary>
		private string EditFormulaText
		{
			get => GetString("", "EditFormulaText");
			set => Set(value, "EditFormulaText");
		}

		private string FormulaErrorText
		{
			get => GetString("", "FormulaErrorText");
			set => Set(value, "FormulaErrorText");
		}

		private bool FormulaHasError
		{
			get => Get(false, "FormulaHasError");
			set => Set(value, "FormulaHasError");
		}

		public PointsFormulaEditView()
		{
			_errors = new List<string>();
			_gamesCollection = new XCollection<GameHistoryData>(true);
			base.WidthFillParent = true;
			base.Margins = base.Margins.WithTopSetTo(12);
			AddLabelAndHelpButtonRow();
			AddFormulaAndErrorRows();
			AddExamplePointsTable();
			_formulaHelpDialog = CreateFormulaHelpDialog();
			Bind("EditFormulaText", OnEditFormulaTextChanged);
		}

		private void AddLabelAndHelpButtonRow()
		{
			XTextView item = new XTextView("Formula:");
			XView xView = Theme2.MiniHelpButton(ShowFormulaHelpDialog);
			xView.Margins = xView.Margins.WithRightSetTo(9);
			XTableLayoutView xTableLayoutView = new XTableLayoutView();
			xTableLayoutView.WidthFillParent = true;
			xTableLayoutView.SetCellView(0, 0, item);
			xTableLayoutView.SetCellView(0, 1, xView);
			xTableLayoutView.SetColumnWidths(-2f, -1f);
			Add(xTableLayoutView);
		}

		private void AddFormulaAndErrorRows()
		{
			// Tied to EditFormulaText by property name.
			XTextEditView xTextEditView = Theme2.EditBox(this, "EditFormulaText");
			xTextEditView.SingleLine = true;
			xTextEditView.WordWrap = true;
			xTextEditView.InputType = XTextEditInputType.Text;
			xTextEditView.CapitaliseSentences = false;
			xTextEditView.MaxTextLength = 500;
			xTextEditView.EmptyTextMessage = "Points Formula";
			xTextEditView.WidthFillParent = true;
			xTextEditView.Margins = xTextEditView.Margins.WithLeftSetTo(3);
			xTextEditView.Margins = xTextEditView.Margins.WithBottomSetTo(3);
			xTextEditView.FontName = XFont.GenericMonospaceName;
			// Reserves about three and a half lines of height; for example, a font height of 16
			// gives 56.
			xTextEditView.MinimumContentHeight = (int)(xTextEditView.Font.Height * 3.5);
			XTextView xTextView = new XTextView();
			xTextView.Padding = xTextView.Padding.WithTopSetTo(0);
			xTextView.FontSize *= 0.9f;
			xTextView.BindTextTo(this, "FormulaErrorText", null);
			// Only real errors turn red, so "Formula missing" and "Formula OK" both appear in
			// gray.
			xTextView.Bind(this, "FormulaHasError", delegate
			{
				xTextView.ForeColor = (FormulaHasError ? Theme.ErrorTextColor : Color.Gray);
			});
			Add(xTextEditView);
			Add(xTextView);
		}

		private GameHistoryData SelectedExampleGame
		{
			get => Get<GameHistoryData>(null, "SelectedExampleGame");
			set => Set(value, "SelectedExampleGame");
		}

		private void AddExamplePointsTable()
		{
			XTextView xTextView = new XTextView
			{
				ForeColor = Color.Blue
			};
			Add(xTextView);
			XTextView xTextView2 = new XTextView("Showing example points for game:");
			xTextView2.Margins = xTextView2.Margins.WithLeftSetTo(9);
			XCustomButton xCustomButton = Theme2.NewFlatButton("", ShowSelectExampleGameDialog);
			// Sets the button caption right away for the current value and again whenever the
			// selected game changes.
			BindAndRunNow("SelectedExampleGame", delegate
			{
				GameHistoryData selectedExampleGame = SelectedExampleGame;
				if (selectedExampleGame == null)
				{
					xCustomButton.Text = "(no game)";
				}
				else
				{
					xCustomButton.Text = selectedExampleGame.GameStarted.ToShortDateString();
				}
			});
			// A second binding on the same property rebuilds the example table for the newly
			// chosen game.
			Bind("SelectedExampleGame", UpdateExamplePointsTable);
			XTableLayoutView item = new XTableLayoutView();
			item.SetCellView(0, 0, xTextView2, XContentAlignment.MiddleLeft);
			item.SetCellView(0, 1, xCustomButton);
			_examplePointsTable = new XTableLayoutView();
			_examplePointsTable.WidthFillParent = false;
			_examplePointsTable.DefaultCellAlignment = XContentAlignment.MiddleCenter;
			XTableLayoutView exampleLayout = new XTableLayoutView();
			// Starts hidden; the toggle label and DoShowHide keep the label text in step with this
			// visibility.
			exampleLayout.Visible = false;
			exampleLayout.DefaultCellAlignment = XContentAlignment.MiddleLeft;
			exampleLayout.Add(item);
			exampleLayout.Add(_examplePointsTable);
			xTextView.Click += delegate
			{
				DoShowHide();
			};
			RefreshLabel();
			Add(exampleLayout);
			void DoShowHide()
			{
				// Rebuilds the table just before it is revealed, so it reflects the current
				// formula even if it was not updated while hidden.
				if (!exampleLayout.Visible)
				{
					UpdateExamplePointsTable();
				}
				exampleLayout.Visible = !exampleLayout.Visible;
				RefreshLabel();
			}
			void RefreshLabel()
			{
				xTextView.Text = (exampleLayout.Visible ? "Example points table [Hide]" : "Example points table [Show]");
			}
		}

		/// <summary>
		/// Because this is async void and nothing awaits it, any exception is caught and logged
		/// here.
		/// </summary>
		private async void ShowSelectExampleGameDialog()
		{
			try
			{
				CreateSelectExampleGameDialog();
				// Clears the selection and waits for the adapter to sync before and after swapping
				// the items, so the previous game is reselected only once the list has been
				// rebuilt.
				_gamesListViewAdapter.SelectedItem = null;
				await _gamesListViewAdapter.WaitForSyncToFinish();
				_gamesCollection.ReplaceAll(_seasonGames);
				await _gamesListViewAdapter.WaitForSyncToFinish();
				_gamesListViewAdapter.SelectedItem = SelectedExampleGame;
				if (_gamesCollection.Count == 0)
				{
					_selectExampleGameMessage.Text = "No games in season.";
					_selectExampleGameMessage.Visible = true;
					// With no games, the message appears without an OK button.
					_selectExampleGameDialog.Buttons = XMessageBoxButtons.None;
				}
				else
				{
					_selectExampleGameMessage.Text = "";
					_selectExampleGameMessage.Visible = false;
					_selectExampleGameDialog.Buttons = XMessageBoxButtons.Ok;
				}
				// The selection is written only when ShowAsync returns true; assigning it updates
				// the button caption and the table through the bindings.
				if (await _selectExampleGameDialog.ShowAsync())
				{
					SelectedExampleGame = _gamesListViewAdapter.SelectedItem;
				}
			}
			catch (Exception error)
			{
				XLog.Error(error);
			}
		}

		private void CreateSelectExampleGameDialog()
		{
			// Builds the dialog once; later calls reuse the same dialog, list view and adapter.
			if (_selectExampleGameDialog != null)
			{
				return;
			}
			XLinearLayoutView xLinearLayoutView = new XLinearLayoutView();
			xLinearLayoutView.VerticalScrolling = true;
			_selectExampleGameMessage = new XTextView();
			_selectExampleGameMessage.MarginsAll = 6;
			xLinearLayoutView.Add(_selectExampleGameMessage);
			SeasonGamesListView seasonGamesListView = new SeasonGamesListView();
			seasonGamesListView.VerticalScrolling = false;
			seasonGamesListView.EnableItemSelection = true;
			seasonGamesListView.Padding = new XThickness(0, 3);
			_gamesListViewAdapter = new XListViewAdapter<GameHistoryData>(_gamesCollection, seasonGamesListView, (GameHistoryData game) => new SeasonGamesItemView(true, game, null));
			// Compares b to a, so later GameStarted values sort first and the newest game sits at
			// the top.
			_gamesListViewAdapter.ItemComparison = (GameHistoryData a, GameHistoryData b) => b.GameStarted.CompareTo(a.GameStarted);
			_gamesListViewAdapter.KeepListViewSorted = true;
			xLinearLayoutView.Add(seasonGamesListView);
			_selectExampleGameDialog = new XDialogBox();
			_selectExampleGameDialog.Caption = "Select game";
			_selectExampleGameDialog.DialogView = xLinearLayoutView;
			_selectExampleGameDialog.Buttons = XMessageBoxButtons.Ok;
		}

		private void UpdateExamplePointsTable()
		{
			// Returns without changes if the table or points system is missing, or if the formula
			// is blank.
			if (!XLog.AssertNotNull(_examplePointsTable, "_examplePointsTable", "UpdateExamplePointsTable"))
			{
				return;
			}
			if (!XLog.AssertNotNull(_pointsSystem, "_pointsSystem", "UpdateExamplePointsTable"))
			{
				return;
			}
			if (string.IsNullOrWhiteSpace(EditFormulaText))
			{
				return;
			}
			// Thirteen rows: one header row plus finish positions 1 to 12.
			_examplePointsTable.RowCount = 13;
			SuspendLayout(null);
			try
			{
				GameHistoryData selectedExampleGame = SelectedExampleGame;
				List<string> listedVariableNames = new List<string>();
				// Called here to collect variable names with no error list; if the formula fails,
				// the table keeps whatever it showed before.
				if (!_pointsSystem.CheckPointsFormula(EditFormulaText, null, listedVariableNames))
				{
					return;
				}
				// f already has its own first column, so it is dropped from the variable columns.
				if (listedVariableNames.Contains("f"))
				{
					listedVariableNames.Remove("f");
				}
				// Finish column, one column per variable, then Points; for example, a formula
				// using f, e and np gives 1 + 2 + 1 = 4 columns.
				_examplePointsTable.ColumnCount = 1 + listedVariableNames.Count + 1;
				int row = 0;
				int column = 0;
				SetPointsTableText(row, column, "Finish\nPosition (f)");
				column++;
				int i;
				for (i = 0; i < listedVariableNames.Count; i++)
				{
					SetPointsTableText(row, column, listedVariableNames[i]);
					column++;
				}
				SetPointsTableText(row, column, "Points");
				row++;
				// Passed to each GetPointsForFormula call; a listed variable missing from it after
				// the call shows as an empty cell.
				Dictionary<string, double> decision = new Dictionary<string, double>();
				// The numeric format follows the system's decimal places; for example, 2 gives
				// "N2", so 12.5 shows as 12.50.
				string format = "N" + _pointsSystem.PointsDecimalPlaces;
				for (int position = 1; position <= 12; position++)
				{
					column = 0;
					SetPointsTableText(row, column, position.ToString());
					column++;
					float pointsForFormula = _pointsSystem.GetPointsForFormula(selectedExampleGame, position, EditFormulaText, decision);
					for (i = 0; i < listedVariableNames.Count; i++)
					{
						string key = listedVariableNames[i];
						if (decision.TryGetValue(key, out var value))
						{
							// Variable values are shown to four places with midpoints rounded away
							// from zero; for example, 0.123456 shows as 0.1235.
							SetPointsTableText(row, column, Math.Round(value, 4, MidpointRounding.AwayFromZero).ToString());
						}
						else
						{
							SetPointsTableText(row, column, "");
						}
						column++;
					}
					SetPointsTableText(row, column, pointsForFormula.ToString(format));
					row++;
				}
			}
			catch
			{
			}
			finally
			{
				// Runs on every exit, including the early return after a failed check and any
				// exception swallowed above, so layout is always resumed.
				ResumeLayout(null);
			}
		}

		private void SetPointsTableText(int row, int column, string text)
		{
			// Reuses the cell's existing text view when there is one; otherwise it creates and
			// styles a new one the first time that cell is written.
			XTextView xTextView = _examplePointsTable.GetCellView(row, column) as XTextView;
			if (xTextView == null)
			{
				xTextView = new XTextView();
				xTextView.Margins = new XThickness(6, 0);
				xTextView.PaddingAll = 0;
				xTextView.FontSize *= 0.9f;
				xTextView.TextAlign = XContentAlignment.MiddleCenter;
				_examplePointsTable.SetCellView(row, column, xTextView);
			}
			xTextView.Text = text;
		}

		protected override void OnPointsSystemChanged()
		{
			base.OnPointsSystemChanged();
			// Clears the old example rows before the new system's formula is loaded.
			_examplePointsTable.Clear();
			// Assigning the text fires the EditFormulaText binding, which starts the delayed check
			// for the new formula.
			EditFormulaText = _pointsSystem?.PointsFormula;
			UpdateSelectedExampleGame();
		}

		protected override void OnPointsSystemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnPointsSystemPropertyChanged(sender, e);
			if (_loading || _pointsSystem == null)
			{
				return;
			}
			switch (e.PropertyName)
			{
			// A formula changed elsewhere is copied into the edit box.
			case "PointsFormula":
				EditFormulaText = _pointsSystem?.PointsFormula;
				break;
			case "UsePlayersFirstKnockout":
			// These settings change the computed values or how they are formatted, so only the
			// table is rebuilt.
			case "PointsDecimalPlaces":
				UpdateExamplePointsTable();
				break;
			}
		}

		protected override void OnSeasonGamesChanged(object sender, EventArgs e)
		{
			base.OnSeasonGamesChanged(sender, e);
			UpdateSelectedExampleGame();
		}

		private void UpdateSelectedExampleGame()
		{
			try
			{
				// With no season games, the example game is cleared.
				if (_seasonGames == null || _seasonGames.Count == 0)
				{
					SelectedExampleGame = null;
					return;
				}
				// Keeps a valid selection, and otherwise picks the last entry of _seasonGames.
				if (SelectedExampleGame == null || !_seasonGames.Contains(SelectedExampleGame))
				{
					SelectedExampleGame = _seasonGames.Last();
				}
			}
			catch (Exception error)
			{
				XLog.Error(error);
			}
		}

		private void OnEditFormulaTextChanged()
		{
			UpdateSeasonPointsFormulaDelayed();
		}

		private void UpdateSeasonPointsFormulaDelayed()
		{
			if (_loading)
			{
				return;
			}
			if (_delayedUpdateSeasonPointsFormula == null)
			{
				_delayedUpdateSeasonPointsFormula = new XDelayedTask(UpdateSeasonPointsFormula, 800, true, true);
			}
			// A blank formula shows a neutral "Formula missing" and does not start the task, so
			// nothing is saved.
			if (string.IsNullOrWhiteSpace(EditFormulaText))
			{
				FormulaHasError = false;
				FormulaErrorText = "Formula missing";
				return;
			}
			// Clears the previous status while the delayed check is pending.
			FormulaHasError = false;
			FormulaErrorText = "";
			_delayedUpdateSeasonPointsFormula.Start();
		}

		private void UpdateSeasonPointsFormula()
		{
			if (_loading)
			{
				return;
			}
			if (!XLog.AssertNotNull(_pointsSystem, "_pointsSystem", "UpdateSeasonPointsFormula"))
			{
				return;
			}
			// Checks for a blank formula again, since the text may have been cleared before the
			// task ran.
			if (string.IsNullOrWhiteSpace(EditFormulaText))
			{
				FormulaHasError = false;
				FormulaErrorText = "Formula missing";
			}
			else if (!_pointsSystem.CheckPointsFormula(EditFormulaText, _errors, null) && _errors.Count > 0)
			{
				FormulaHasError = true;
				FormulaErrorText = _errors[0];
			}
			else
			{
				FormulaHasError = false;
				FormulaErrorText = "Formula OK";
				// The table is rebuilt from the edit text first; then the formula is stored, which
				// raises a PointsFormula property change that copies the same text back into the
				// box.
				UpdateExamplePointsTable();
				_pointsSystem.PointsFormula = EditFormulaText;
			}
		}

		private void ShowFormulaHelpDialog()
		{
			_formulaHelpDialog.Show();
		}

		private XDialogBox CreateFormulaHelpDialog()
		{
			// Shared by the local helpers below; NewTable must run before any AddRow, because
			// AddRow writes into this table, and row restarts at 0 for each new table.
			XTableLayoutView table = null;
			int row = 0;
			XLinearLayoutView layout = new XLinearLayoutView
			{
				FillParent = true,
				VerticalScrolling = true,
				PaddingAll = 6
			};
			AddText("Formulas can be used to calculate how many points to award players for each finishing position in a game.");
			AddText("In addition to common mathematical operators and functions, variables can be used in formulas to calculate points based on a player's finishing position and other values from the game.");
			NewTable("Player Variables");
			AddRow("f", "Finish position of player, or position of first knockout if that option is selected");
			AddRow("e", "Number of player's Entries (buy-ins and re-entries)");
			AddRow("r", "Number of player's Rebuys");
			AddRow("a", "Number of player's Add-ons");
			AddRow("b", "Number of Bounty chips player ended game with");
			AddRow("k", "Number of players Knocked out by player");
			AddRow("m", "Money paid by player for Buy-ins, Re-entries, Rebuys, Add-ons");
			AddRow("z", "Prize amount won by player");
			NewTable("Game Variables");
			AddRow("me", "Money: Entry (buy-in and re-entry) amount");
			AddRow("mr", "Money: Rebuy amount");
			AddRow("ma", "Money: Add-on amount");
			AddRow("mb", "Money: Bounty amount");
			AddRow("np", "Number of Players (excluding re-entries, rebuys)");
			AddRow("ne", "Number of Entries (buy-ins and re-entries)");
			AddRow("nr", "Number of Rebuys");
			AddRow("na", "Number of Add-ons");
			AddRow("nb", "Number of Bounty chips");
			AddRow("tb", "Total Bounty pool");
			AddRow("te", "Total Entry (buy-in and re-entry) amounts paid");
			AddRow("tr", "Total Rebuy amounts paid");
			AddRow("ta", "Total Add-on amounts paid");
			AddRow("tz", "Total Prize pool");
			NewTable("Functions");
			AddRow("if(condition,\n  when-true,\n  when-false)", "Select value based on whether condition is true or false");
			AddRow("ceil(x)", "Round up");
			AddRow("floor(x)", "Round down");
			AddRow("round(x,dec)", "Round to 'dec' decimal places");
			AddRow("max(a,b)", "Maximum");
			AddRow("min(a,b)", "Minimum");
			NewTable("Operators");
			AddRow("+ - * /", "Add, Subtract, Multiply, Divide");
			AddRow("^", "Raise to Power");
			NewTable("Boolean Oparators");
			AddRow("=", "Equal to");
			AddRow("<", "Less than");
			AddRow("<=", "Less than or Equal to");
			AddRow(">", "Greater than");
			AddRow(">=", "Greater than or Equal to");
			AddRow("!=", "Not equal to");
			AddRow("<>", "Not equal to");
			AddRow("&&", "Logical AND");
			AddRow("||", "Logical OR");
			AddRow("!", "Logical NOT");
			NewTable("Other Variables");
			AddRow("true", "Boolean true");
			AddRow("false", "Boolean false");
			AddRow("pi", "Pi");
			NewTable("Other Functions");
			AddRow("ln(x)", "Natural logarithm");
			AddRow("log(x,b)", "Logarithm with base b");
			AddRow("log10(x)", "Base-10 logarithm");
			AddRow("sqrt(x)", "Square root");
			AddRow("abs(x)", "Absolute value");
			AddRow("mod(a,b)", "Modulo");
			AddRow("fact(x)", "Factorial");
			AddRow("sin(x)", "Sine");
			AddRow("cos(x)", "Cosine");
			AddRow("tan(x)", "Tangent");
			return new XDialogBox
			{
				Caption = "Points Formulas",
				DialogView = layout
			};
			// Writes the key in monospace in column 0 and the description in column 1 of the
			// current table, then moves to the next row.
			void AddRow(string key, string value)
			{
				XTextView keyView = Theme2.TextLine(key);
				keyView.FontName = XFont.GenericMonospaceName;
				keyView.FontSize *= 0.9f;
				XTextView valueView = Theme2.TextLine(value);
				valueView.FontSize *= 0.9f;
				table.SetCellView(row, 0, keyView);
				table.SetCellView(row, 1, valueView);
				row++;
			}
			void AddText(string text)
			{
				XTextView item = Theme2.TextLine(text);
				item.FontSize *= 0.9f;
				item.Margins = item.Margins.WithBottomSetTo(6);
				layout.Add(item);
			}
			void NewTable(string text)
			{
				XTextView item = Theme2.TextLine(text);
				item.BoldFont = true;
				// The first heading gets a top margin of 6 and each later heading gets 9, which
				// adds space between sections.
				item.Margins = item.Margins.WithTopSetTo((table == null) ? 6 : 9);
				item.Margins = item.Margins.WithBottomSetTo(3);
				layout.Add(item);
				table = new XTableLayoutView();
				table.SetColumnWidths(-1f, -2f);
				table.WidthFillParent = true;
				layout.Add(table);
				row = 0;
			}
		}
	}
}
