/*
 * Builds the dialog for choosing between counting players by number and picking them from the
 * player database. The choice is written straight to the blinds model. Each row's image, radio
 * button and description is tagged with a "UsePlayerDatabase" value, so a single click handler on
 * the table can tell which row was clicked. Before each display the options are locked if the
 * tournament already has players. A checkbox bound to AskForPlayerTrackingMode sits at the bottom.
 */
using System;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Players
{
    public class PlayerTrackingModeDialog : XDialogBox
    {
        private XBlindsModel _blindsModel;
        public event Action ModeSelectionChanged;

        public PlayerTrackingModeDialog(XBlindsModel blindsModel)
        {
            _blindsModel = blindsModel;

            Caption = "Player Tracking Mode";
            DialogView = CreateDialogView();
            Buttons = XMessageBoxButtons.OK;
        }

        private XView CreateDialogView()
        {
            //Cannot change this after you have added the first player
            var txtCantChangeMode = new XTextView("Player Tracking Mode can't be changed after players have been added to the tournament.");
            txtCantChangeMode.ForeColor = Theme.ErrorTextColor;
            txtCantChangeMode.Visible = false;
            txtCantChangeMode.MarginsAll = 9;
            txtCantChangeMode.TextAlign = XContentAlignment.MiddleCenter;

            // Adds one row to modeOptions: the image in column 0, and the radio button with its
            // description in column 1. It captures modeOptions, so it can only be called after
            // that variable is assigned.
            XRadioButtonView Option(bool usePlayerDatabase, out XRadioButtonView opt)
            {
                var picture = new XImageView(XBitmap.FromResource(typeof(XPageBaseView).Assembly, usePlayerDatabase ? "Images.PlayersInTourney.png" : "Images.PlayerNumbers.png"));
                picture.SizeImageToHeight(XFont.DefaultFont.CharHeight * 3);
                picture.Margins = new XThickness(0, 6, 0, 0);

                opt = new XRadioButtonView(usePlayerDatabase ? "Use Player Database" : "Number of Players");
                opt.BoldFont = true;
                opt.Margins = new XThickness(18, 6, 0, 0);

                var txt = new XTextView();
                txt.Margins = txt.Margins.WithLeftSetTo(22);
                if (!usePlayerDatabase)
                {
                    txt.Text = $"Track only the number of entries, rebuys, etc.";
                }
                else
                {
                    txt.Text = "Select players from the Player Database when adding entries, rebuys, etc.";
                }
                // The same tag goes on the picture, the radio button and the description, so
                // clicking any of them selects this mode.
                opt["UsePlayerDatabase"] = picture["UsePlayerDatabase"] = txt["UsePlayerDatabase"] = usePlayerDatabase;

                var textContainer = new XLinearLayoutView(XOrientation.Vertical);
                textContainer.Add(opt);
                textContainer.Add(txt);

                // Appends at the next free row: the first call puts "Number of Players" in row 0
                // and the second puts "Use Player Database" in row 1.
                int row = modeOptions.RowCount;
                modeOptions.SetCellView(row, 0, picture);
                modeOptions.SetCellView(row, 1, textContainer);

                return opt;
            }

            var modeOptions = new XTableLayoutView();

            Option(false, out XRadioButtonView optPlayerNumbers);
            Option(true, out XRadioButtonView optPlayerDatabase);

            modeOptions.Margins = new XThickness(18, 18, 18, 0);
            modeOptions.DefaultCellAlignment = XContentAlignment.TopLeft;
            modeOptions.SetColumnWidths(-1, -2);

            // Writes the mode to the model and then sets both radio buttons, so exactly one is
            // checked.
            Action<bool> SetOption = delegate (bool playerDatabase)
            {
                _blindsModel.UsePlayerTrackingWithDatabase = playerDatabase;
                optPlayerNumbers.Checked = !playerDatabase;
                optPlayerDatabase.Checked = playerDatabase;
            };

            // A click on a view without the tag fails the assert and is ignored. A tagged click
            // sets the mode and raises ModeSelectionChanged, even when the mode is unchanged.
            modeOptions.Click += delegate (object s, XViewUIEventArgs e)
            {
                XView clickedView = e.OriginatingView;
                if (!XLog.Assert(clickedView.HasProperty("UsePlayerDatabase")))
                {
                    return;
                }

                var setToPlayerDatabase = clickedView.BoolProperty("UsePlayerDatabase", false);
                SetOption(setToPlayerDatabase);

                ModeSelectionChanged?.Invoke();
            };

            // Checked each time the dialog is shown, so the lock follows the current player count.
            ShowingDialog += delegate
            {
                //Cannot change this after you have added the first player
                bool allowChangeMode = _blindsModel.PayoutCalculatorModel.Players == 0;
                txtCantChangeMode.Visible = !allowChangeMode;
                modeOptions.Enabled = allowChangeMode;
            };

            //Add ask for player tracking mode checkbox at the bottom
            var checkbox = Theme2.Checkbox("Show when adding first player", @checked: false);
            checkbox.Margins = new XThickness(18, 9, 0, 0);
            checkbox.BindToSource(nameof(XCheckboxView.Checked), _blindsModel, nameof(XBlindsModel.AskForPlayerTrackingMode));

            var chkContainer = new XTableLayoutView();
            chkContainer.WidthFillParent = true;
            chkContainer.Add(checkbox);
            chkContainer.SetCellAlignment(checkbox, XContentAlignment.MiddleCenter);

            var dv = new XLinearLayoutView();
            dv.Add(txtCantChangeMode);
            dv.Add(modeOptions);
            dv.Add(chkContainer);

            // Sets the initial radio buttons from the model; this also writes the same value back
            // to the model.
            SetOption(_blindsModel.UsePlayerTrackingWithDatabase);

            return dv;
        }
    }
}
