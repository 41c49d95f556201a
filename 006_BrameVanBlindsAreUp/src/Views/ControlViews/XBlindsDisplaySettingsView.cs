/*
 * Builds a scrolling settings panel for the blinds display: checkboxes bound by property name to
 * BlindsModel, two rows of preset colour squares with a custom-colour row under each, and a
 * privacy section. Clicking a preset or custom square writes that square's BackColor into the
 * matching Theme colour. The Edit button in a custom row instead records on
 * XBlindsDisplayColoursView which colour is being edited and its current value, then switches the
 * controls view there. OnThemeColorsChanged reads the theme colours back and thickens the border
 * of the matching square, falling back to the custom square when no preset matches.
 */
using XLib.Views;
using XLib.Views.Dialogs;
using XLib;
using BrameVan.BlindsAreUp.ViewModels;
using System.Drawing;
using XLib.Drawing;
using BrameVan.BlindsAreUp.Views.Chips;
using XLib.Dialogs.Parts;
using BrameVan.BlindsAreUp.Views.ControlViews;

namespace BrameVan.BlindsAreUp.Views.ControlViews
{
    public partial class XBlindsDisplaySettingsView : XControlBaseView
    {

        //=============
        // Construction
        //
        public XBlindsDisplaySettingsView(XControlsViewModel controlsViewModel) : base("BlindsDisplaySettingsView", controlsViewModel)
        {

            Title = "Settings";

            // Vertical scrolling lets the list of sections grow past the screen height. Every
            // section below is appended in turn, so the order of the Add calls is the order shown
            // on screen.
            _settingsLayout = new XLinearLayoutView("SettingsLayout") { Orientation = XOrientation.Vertical, VerticalScrolling = true };

            _settingsLayout.Add(Theme.Heading("Display"));
            // Each checkbox is tied to a BlindsModel property by its name, and nameof keeps that
            // binding in step if a property is renamed.
            _settingsLayout.Add(Theme.Checkbox("Blinds Schedule Name", BlindsModel, nameof(BlindsModel.ShowMainTitle)));
            _settingsLayout.Add(Theme.Checkbox("Current Level Number", BlindsModel, nameof(BlindsModel.ShowCurrentLevelNumber)));
            _settingsLayout.Add(Theme.Checkbox("Previous and Next Blinds", BlindsModel, nameof(BlindsModel.ShowPrevNextBlinds)));
            _settingsLayout.Add(Theme.Checkbox("Upcoming Breaks", BlindsModel, nameof(BlindsModel.ShowUpcomingBreaks)));
            _settingsLayout.Add(Theme.Checkbox("Shadows on Timer/Blinds Text", BlindsModel, nameof(BlindsModel.ShadowsOnText)));

            _settingsLayout.Add(Theme.HeadingDivider(XLang.COLORS));

            _settingsLayout.Add(Theme.Label("Background:"));
            // The colour tables are kept in fields because OnThemeColorsChanged walks their
            // children to mark the selected colour.
            _backColorTable = ColorTable();
            _backColorTable.Click += _backColorTable_Click;
            _settingsLayout.Add(_backColorTable);

            // The custom square comes back through the out parameter and is stored. The click
            // handler uses it to tell the square apart from the Edit button and the caption, and
            // OnThemeColorsChanged uses it to refresh the square's colour later.
            _customBackColorTable = CustomColorTable("Custom Background:", Theme.CustomBlindsDisplayBackColor, out _customBackColorSquare);
            _customBackColorTable.Click += _customBackColorTable_Click;
            _settingsLayout.Add(_customBackColorTable);

            _settingsLayout.Add(Theme.Label("Text:"));
            _textColorTable = ColorTable();
            _textColorTable.Click += _textColorTable_Click;
            _settingsLayout.Add(_textColorTable);

            _customTextColorTable = CustomColorTable("Custom Text:", Theme.CustomBlindsDisplayTextColor, out _customTextColorSquare);
            _customTextColorTable.Click += _customTextColorTable_Click;
            _settingsLayout.Add(_customTextColorTable);

            _settingsLayout.Add(Theme.HeadingDivider("Controls"));
            _settingsLayout.Add(Theme.Checkbox($"{XLang.SWIPE_DRAG} Blinds Display to Toggle Full-Screen", BlindsModel, nameof(BlindsModel.SwipeForFullScreen)));
            _settingsLayout.Add(Theme.Checkbox($"{XLang.TAP_CLICK} Time to Start/Pause", BlindsModel, nameof(BlindsModel.TapTimeToStartPause)));
            _settingsLayout.Add(Theme.Checkbox($"{XLang.TAP_CLICK} Previous/Next to Change Level", BlindsModel, nameof(BlindsModel.TapPrevNextToChangeLevel)));
            _settingsLayout.Add(Theme.Checkbox($"{XLang.TAP_CLICK} Sidebar to View Settings", BlindsModel, nameof(BlindsModel.TapSidebarToViewSettings)));
            _settingsLayout.Add(Theme.Checkbox("Show the Reset Confirmation Message Box", BlindsModel, nameof(BlindsModel.EnableResetConfirmation)));

            // The Screen section, heading included, is only added on platforms that can keep the
            // screen on. Elsewhere it is left out entirely.
            if (XPlatform.Native.SupportsKeepScreenOn)
            {
                _settingsLayout.Add(Theme.HeadingDivider("Screen"));
                _settingsLayout.Add(Theme.Checkbox("Keep Screen On", BlindsModel, nameof(BlindsModel.KeepScreenOn)));
            }

            _settingsLayout.Add(Theme.HeadingDivider("Privacy"));

            _settingsLayout.Add(Theme.LinkLabel("Privacy Policy", "http://www.app-site.example/privacy-policy/"));

            _btnAdsConsent = Theme.Button("Privacy and Data Protection", () => RalleDexAdsConsentForm.ShowConsentForm(true));
            _settingsLayout.Add(_btnAdsConsent);
            // Subscribing to ShowAds changes keeps the button's visibility current later on, and
            // the direct call that follows sets it for the first time.
            App.ShowAds.Changed += (s, e) => UpdateAdsConsentButton();
            UpdateAdsConsentButton();

            _settingsLayout.Add(Theme.ScreenEndSpace());

            ContentView = _settingsLayout;
            // Runs once the tables exist, because OnThemeColorsChanged does nothing while
            // _backColorTable is still null. This marks the current colours when the panel first
            // appears.
            OnThemeColorsChanged();
        }

        //
        // Construction
        //============

        //================
        // Build the Color Tables
        //
        XTableLayoutView ColorTable()
        {
            XTableLayoutView view = new XTableLayoutView();
            view.WidthFillParent = true;
            view.Margins = new XThickness(Theme.LeftIndent, 0, 0, 0);

            // Lays the nine preset colours in one row, columns 0 to 8, with x counting up as each
            // square is placed.
            int x = 0;
            view.SetCellView(0, x++, ColorSquare(Color.Black));
            view.SetCellView(0, x++, ColorSquare(Color.DimGray));
            view.SetCellView(0, x++, ColorSquare(Color.White));
            view.SetCellView(0, x++, ColorSquare(Color.Red));
            view.SetCellView(0, x++, ColorSquare(Color.Maroon));
            view.SetCellView(0, x++, ColorSquare(Color.Green));
            view.SetCellView(0, x++, ColorSquare(Color.Olive));
            view.SetCellView(0, x++, ColorSquare(Color.Blue));
            view.SetCellView(0, x++, ColorSquare(Color.Teal));
            // All nine columns get the same width setting of 1.
            view.SetAllColumnWidths(1);

            return view;
        }

        XView ColorSquare(Color c, int minWidth = 0)
        {
            // A single space gives the text view content to lay out. What matters is the square's
            // BackColor, which the click handlers copy straight into the theme.
            XTextView CS = new XTextView { Name = "ColorSquare" };
            CS.Text = " ";
            CS.FillParent = true;
            CS.BorderColor = Color.DarkGray;
            CS.BordersAll = 1;
            CS.BackColor = c;
            // Only the custom square passes a minimum width. Preset squares use 0 and take their
            // size from the table.
            CS.MinimumContentWidth = minWidth;
            return CS;
        }

        /// <summary>
        /// Builds a one-row table holding an Edit button, a right-aligned caption, and then a
        /// colour square at least three font heights wide.
        /// </summary>
        XTableLayoutView CustomColorTable(string buttonText, Color selectedColor, out XView customColorSquare)
        {
            XTableLayoutView view = new XTableLayoutView();
            view.Margins = new XThickness(Theme.LeftIndent, 0, 0, 0);
            view.Padding = new XThickness(0, 3, 0, 6);

            int x = 0;
            XButton editButton = new XCustomButton("Edit", " Edit ");
            view.SetCellView(0, x++, editButton);
            XTextView editCaption = new XTextView("   Custom:") { HeightFillParent = true, TextAlign = XContentAlignment.MiddleRight };
            view.SetCellView(0, x++, editCaption);

            customColorSquare = ColorSquare(selectedColor, Font.Height * 3);
            view.SetCellView(0, x++, customColorSquare);

            return view;
        }

        void _backColorTable_Click(object sender, XViewUIEventArgs e)
        {
            // In this table only the colour squares are XTextViews, so clicks that start anywhere
            // else are ignored.
            if (!(e.OriginatingView is XTextView))
                return;
            Theme.BlindsDisplayBackColor = e.OriginatingView.BackColor;
        }

        void _customBackColorTable_Click(object sender, XViewUIEventArgs e)
        {
            // The button is checked first, and a click on the caption matches neither branch and
            // does nothing. Before switching views, the colours view is told it is editing the
            // background and is given the current background colour.
            if (e.OriginatingView is XCustomButton)
            {
                XBlindsDisplayColoursView.ChooseBackgroundColour = true;
                XBlindsDisplayColoursView.OriginalColor = Theme.BlindsDisplayBackColor;
                ControlsViewModel.CurrentControlsView = XControlsViewType.BlindsDisplayColours;
            }
            else if (e.OriginatingView == _customBackColorSquare)
                Theme.BlindsDisplayBackColor = e.OriginatingView.BackColor;
        }

        void _textColorTable_Click(object sender, XViewUIEventArgs e)
        {
            if (!(e.OriginatingView is XTextView))
                return;
            Theme.BlindsDisplayTextColor = e.OriginatingView.BackColor;
        }

        void _customTextColorTable_Click(object sender, XViewUIEventArgs e)
        {
            // Same flow as the background handler, except ChooseBackgroundColour is set to false
            // so the colours view edits the text colour.
            if (e.OriginatingView is XCustomButton)
            {
                XBlindsDisplayColoursView.ChooseBackgroundColour = false;
                XBlindsDisplayColoursView.OriginalColor = Theme.BlindsDisplayTextColor;
                ControlsViewModel.CurrentControlsView = XControlsViewType.BlindsDisplayColours;
            }
            else if (e.OriginatingView == _customTextColorSquare)
                Theme.BlindsDisplayTextColor = e.OriginatingView.BackColor;
        }

        protected override void OnThemeColorsChanged()
        {
            // Returns while the tables are still unbuilt, which is the case until the constructor
            // reaches its final call.
            if (_backColorTable == null)
                return;

            SuspendLayout();

            // Colours are compared as ARGB integers, so a named colour such as Color.Black matches
            // an equal colour that was set any other way.
            int backColor = Theme.BlindsDisplayBackColor.ToArgb();
            int textColor = Theme.BlindsDisplayTextColor.ToArgb();

            // backSelected stays true only if no preset matches, and it then means the custom
            // square should be marked. Example: with a Black background the first square is
            // marked, the flag turns false, and the custom square is left plain.
            bool backSelected = true;
            foreach (XView view in _backColorTable.ChildViews)
            {
                if (view.BackColor.ToArgb() == backColor)
                {
                    SetColorSquareSelected(view, true);
                    backSelected = false;
                }
                else
                    SetColorSquareSelected(view, false);
            }
            // The custom square is recoloured from the theme's custom colour before its selection
            // state is set.
            _customBackColorSquare.BackColor = Theme.CustomBlindsDisplayBackColor;
            SetColorSquareSelected(_customBackColorSquare, backSelected);

            bool textSelected = true;
            foreach (XView view in _textColorTable.ChildViews)
            {
                if (view.BackColor.ToArgb() == textColor)
                {
                    SetColorSquareSelected(view, true);
                    textSelected = false;
                }
                else
                    SetColorSquareSelected(view, false);
            }
            _customTextColorSquare.BackColor = Theme.CustomBlindsDisplayTextColor;
            SetColorSquareSelected(_customTextColorSquare, textSelected);

            ResumeLayout();
        }

        /// <summary>
        /// Margin plus border adds up to 5 in both states (0 + 5 or 4 + 1). A marked square
        /// therefore looks thicker without changing its outer size.
        /// </summary>
        void SetColorSquareSelected(XView view, bool selected)
        {
            if (selected)
            {
                view.MarginsAll = 0;
                view.BordersAll = 5;
            }
            else
            {
                view.MarginsAll = 4;
                view.BordersAll = 1;
            }
        }

        void UpdateAdsConsentButton()
        {
            // The button is shown only on Android or in debug builds, and then only while ShowAds
            // is true.
            _btnAdsConsent.Visible = (XPlatform.IsAndroid || XPlatform.IsDebugBuild) && App.ShowAds.Value;
        }

        //
        // Build the Color Tables
        //================
    }

}
