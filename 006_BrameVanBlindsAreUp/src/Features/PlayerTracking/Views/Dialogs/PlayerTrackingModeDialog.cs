/*
 * Shows a dialog for choosing between numbers-only and player-database tracking, and writes each
 * choice straight into the blinds model. The two options are built as table rows: an image, then a
 * radio button over a short explainer. Every view in a row carries a "UsePlayerDatabase" tag, so
 * one click handler on the table can tell which mode was picked from whichever child was clicked.
 * Each time the dialog is shown, the options are disabled and a warning appears if the payout
 * calculator already has players. A checkbox underneath is bound to the model's
 * AskForPlayerTrackingMode.
 */
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.Dialogs;

public class PlayerTrackingModeDialog : XDialogBox
{
	public PlayerTrackingModeDialog(XBlindsModel blindsModel)
	{
		_blindsModel = blindsModel;
		Caption = "Player Tracking Mode";
		DialogView = CreateDialogView();
		// No standard buttons are requested, because a click writes the mode to the model at once
		// and leaves nothing to confirm or cancel.
		Buttons = XMessageBoxButtons.None;
	}
	
	private XBlindsModel _blindsModel;
// Event

	public event Action? ModeSelectionChanged;
	
// Dialog View

	private XView CreateDialogView()
	{
		var txtCantChangeMode = CreateCantChangeModeMessage();
		CreateTrackingModeOptions(out var modeOptions, out var optPlayerNumbers, out var optPlayerDatabase);
		// One handler covers the image, radio button and explainer of both rows, since each
		// carries the tag; OriginatingView is the child that was clicked.
		modeOptions.Click += (s, e) =>
		{
			selectTrackingModeOfView(e.OriginatingView);
		};
		
		var chkShowOnAddFirstPlayer = CreateShowOnAddFirstPlayerCheckbox();
		
		var mainSplit = new XLinearLayoutView { VerticalScrolling = true };
		mainSplit.Add(txtCantChangeMode);
		mainSplit.Add(modeOptions);
		mainSplit.Add(chkShowOnAddFirstPlayer);
		
		// Runs once at construction and raises no event. It also writes PlayerTrackingMode back
		// from PlayerTrackingUsesDatabase, so the model ends up holding one of the two modes this
		// dialog offers.
		selectTrackingMode(_blindsModel.PlayerTrackingUsesDatabase);
		
		// This check runs on every show, not once, because players may be added between showings.
		ShowingDialog += () =>
		{
			// Change tracking mode only when there are no players in the tournament
			// because we need to know the player count to base the payouts on when we switch modes.
			// What if it pays 18 (places), but there are only 10 players, and in Player Numbers mode?
			// 10 players, so the pay-places is set to 10.
			// Then switch to player database mode. It will pay 18 places, not 10!

			var canChangeMode = _blindsModel.PayoutCalculatorModel.Players == 0;
			txtCantChangeMode.Visible = !canChangeMode;
			modeOptions.Enabled = canChangeMode;
		};
		
		return mainSplit;
		
		void selectTrackingModeOfView(XView view)
		{
			// Clicks on untagged views, such as empty table space, leave the mode unchanged.
			if (!view.HasProperty("UsePlayerDatabase")) return;

			var usePlayerDatabase = view.BoolProperty("UsePlayerDatabase", false);
			selectTrackingMode(usePlayerDatabase);
			ModeSelectionChanged?.Invoke();
		}

		void selectTrackingMode(bool usePlayerDatabase)
		{
			if (usePlayerDatabase)
				_blindsModel.PlayerTrackingMode = PlayerTrackingMode.PlayerDatabase;
			else
				_blindsModel.PlayerTrackingMode = PlayerTrackingMode.NumbersOnly;

			// Both radio buttons are set explicitly, so exactly one shows as checked after each
			// call.
			optPlayerNumbers.Checked = !usePlayerDatabase;
			optPlayerDatabase.Checked = usePlayerDatabase;
		}
	}

	private static XTextView CreateCantChangeModeMessage()
	{
		return new XTextView("Player Tracking Mode can't be changed after players have been added to the tournament.")
		{
			ForeColor = Theme.ErrorTextColor,
			Visible = false,
			MarginsAll = 9,
			TextAlign = XContentAlignment.MiddleCenter
		};
	}

	private void CreateTrackingModeOptions(out XTableLayoutView resultTableView, out XRadioButtonView resultOptNumbersOnly, out XRadioButtonView resultOptPlayerDatabase)
	{
		resultTableView = new XTableLayoutView();

		// Rows are added in order: row 0 is Numbers Only, row 1 is Player Database.
		AddModeOptionRow(resultTableView, false, out resultOptNumbersOnly);
		AddModeOptionRow(resultTableView, true, out resultOptPlayerDatabase);

		resultTableView.Margins = new XThickness(18, 18, 18, 0);
		resultTableView.DefaultCellAlignment = XContentAlignment.TopLeft;
		resultTableView.SetColumnWidths(-1, -2);
	}
	
	private void AddModeOptionRow(XTableLayoutView tableView, bool addAsPlayerDatabase, out XRadioButtonView optButton)
	{
		var imgView = new XImageView(XBitmap.FromResource(GetType().Assembly, addAsPlayerDatabase ? "Images.PlayersInTourney.png" : "Images.PlayerNumbers.png"));
		imgView.SizeImageToHeight(XFont.DefaultFont.CharHeight * 3);
		imgView.Margins = new XThickness(0, 6, 0, 0);
		
		optButton = new XRadioButtonView(addAsPlayerDatabase ? "Player Database" : "Numbers Only")
		{
			BoldFont = true,
			Margins = new XThickness(18, 6, 0, 0),
		};
		
		var lblExplainer = new XTextView();
		lblExplainer.Margins = lblExplainer.Margins.WithLeftSetTo(22);
		if (!addAsPlayerDatabase)
		{
			lblExplainer.Text = "Track only the number of entries, rebuys, etc.";
		}
		else
		{
			lblExplainer.Text =
				"Select players from the Player Database when adding entries, rebuys, etc.";
		}
		
		// Tagging all three views lets a click on the image or the description select the same
		// mode as the radio button.
		optButton["UsePlayerDatabase"] = lblExplainer["UsePlayerDatabase"] = imgView["UsePlayerDatabase"] = addAsPlayerDatabase;

		var labelView = new XLinearLayoutView(XOrientation.Vertical);
		labelView.Add(optButton);
		labelView.Add(lblExplainer);
		
		// Taking RowCount appends the row: 0 on the first call, 1 on the second.
		int r = tableView.RowCount;
		tableView.SetCellView(r, 0, imgView);
		tableView.SetCellView(r, 1, labelView);
	}

	private XTableLayoutView CreateShowOnAddFirstPlayerCheckbox()
	{
		var checkbox = Theme2.Checkbox("Select tracking mode when adding first player", false);
		// Two-way link to the model, so toggling updates AskForPlayerTrackingMode without any
		// handler in this dialog.
		checkbox.BindToSource(nameof(XCheckboxView.Checked), _blindsModel, nameof(XBlindsModel.AskForPlayerTrackingMode));

		var tblView = new XTableLayoutView { WidthFillParent = true };
		tblView.SetCellView(0, 0, Theme2.Divider(-1, 9));
		tblView.SetCellView(1, 0, checkbox, XContentAlignment.MiddleLeft);
		
		return tblView;
	}
}
