using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Views.Pages.DisplaySettings;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages
{
    public partial class DisplaySettingsPage : BaseNavPage
    {
        public DisplaySettingsPage(XPagesViewModel controlsViewModel) : base(nameof(DisplaySettingsPage), controlsViewModel)
        {
            // Applied to every section table by AddExpandableSection.
            SectionPadding = new XThickness(0, 6, 3, 6);

            Title = "Display Settings";
            
            _pageLayout = new XLinearLayoutView("PageLayout");
            _pageLayout.VerticalScrolling = true;
            AddLoadingMessage(_pageLayout);
            // The page model must exist before the sections are built, because each section binds
            // its expanded state to it.
            _displaySettingsPageModel = new DisplaySettingsPageModel();
            ContentView = _pageLayout;
        }

        /// <summary>
        /// Runs off the UI thread, so the page first shows only the loading message. The colour
        /// tables exist only after every section is built, which is why the theme colour refresh is
        /// posted to the UI thread at the end rather than run here.
        /// </summary>
        protected override void OnFirstAppearanceBackgroundThread()
        {
            AddSection(_pageLayout, AddMainDisplaySection);
            AddSection(_pageLayout, AddSidebarsSection);
            AddSection(_pageLayout, AddColoursAndBackgroundSection);
            AddSection(_pageLayout, AddControlsSection);
            AddSection(_pageLayout, AddScreenSection);     
            RemoveLoadingMessage(_pageLayout);
            XObject.PostToUIThread(OnThemeColorsChanged);
        }

        private void AddMainDisplaySection()
        {
            AddExpandableSection("Main Display", nameof(DisplaySettingsPageModel.MainDisplaySectionExpanded), out XTableLayoutView sectionTable);
            sectionTable.Add(Theme.Checkbox("Tournament Title", BlindsModel, nameof(BlindsViewModel.ShowMainTitle)));
            sectionTable.Add(Theme.Checkbox("Current Level Number", BlindsModel, nameof(BlindsViewModel.ShowCurrentLevelNumber)));
            sectionTable.Add(Theme.Checkbox("Previous and Next Blinds", BlindsModel, nameof(BlindsViewModel.ShowPrevNextBlinds)));
            sectionTable.Add(Theme.Checkbox("Upcoming Breaks (under Blinds Text)", BlindsModel, nameof(BlindsViewModel.ShowUpcomingBreaks)));
            sectionTable.Add(Theme.Checkbox("Shadows on Timer/Blinds Text", BlindsModel, nameof(BlindsViewModel.ShadowsOnText)));
            sectionTable.Add(Theme.Checkbox("Outlined Timer/Blinds Text", BlindsModel, nameof(BlindsViewModel.OutlineText)));
        }

        private void AddSidebarsSection()
        {
            XView NewHeader(string label)
            {
                XTextView header = new XTextView(label, true);
                header.TextAlign = XContentAlignment.MiddleCenter;
                header.Padding = new XThickness(6, 0, 6, 6);
                return header;
            }

            XView NewLabel(string label)
            {
                XTextView optionLabel = Theme2.Text(label);
                optionLabel.TextAlign = XContentAlignment.MiddleLeft;
                optionLabel.Padding = new XThickness(9, 6, 6, 6);
                ApplyBorder(optionLabel, false);
                return optionLabel;
            }

            XRadioButtonView NewSidebarButton(bool rightBorder = false)
            {
                XRadioButtonView button = new XRadioButtonView("");
                button.Padding = new XThickness(12, 6);
                ApplyBorder(button, rightBorder);
                return button;
            }

            void ApplyBorder(XView view, bool rightBorder = false)
            {
                // Only the top border is always drawn, with the right one optional, so the stacked
                // rows share single divider lines.
                view.Borders = new XThickness(0, 1, rightBorder ? 1 : 0, 0);
                view.BorderColor = Theme.LightBorderColor;
            }

            XTableLayoutView sectionTable;
            AddExpandableSection("Sidebars", nameof(DisplaySettingsPageModel.SidebarSectionExpanded), out sectionTable);

            XTableLayoutView sidebarOptions = new XTableLayoutView();

            // Builds a single row with the label and 3 radio buttons: "Off", "Left", and "Right"
            void AddSidebarOption(string label, string sidebarModelProperty)
            {
                // The converter maps the checked index to a SidebarPosition. The buttons must
                // therefore be added in the same order as the Off, Left and Right header columns.
                XRadioButtonGroup group = new XRadioButtonGroup(new XEnumIntConverter(typeof(SidebarPosition)));
                
                // Row 0 holds the headers, which are set before any option is added, so option
                // rows start at 1 and follow the order of the calls below.
                int row = sidebarOptions.RowCount;
                sidebarOptions.SetCellView(row, 0, NewLabel(label));
                // Only the Off button gets a right border, which separates it from the Left and
                // Right choices.
                sidebarOptions.SetCellView(row, 1, group.Add(NewSidebarButton(true)));
                sidebarOptions.SetCellView(row, 2, group.Add(NewSidebarButton()));
                sidebarOptions.SetCellView(row, 3, group.Add(NewSidebarButton()));
                // The binding is made after all three buttons are in the group, so the stored
                // position can select any of them.
                group.BindToSource(nameof(XCheckedGroup.CheckedIndexEnum), BlindsModel.SidebarModel, sidebarModelProperty);
            }

            sidebarOptions.DefaultCellAlignment = XContentAlignment.Fill;
            sidebarOptions.SetCellView(0, 0, NewHeader(""));
            sidebarOptions.SetCellView(0, 1, NewHeader("Off"));
            sidebarOptions.SetCellView(0, 2, NewHeader("Left"));
            sidebarOptions.SetCellView(0, 3, NewHeader("Right"));

            sidebarOptions.SetColumnWidths(-2, -1, -1, -1);
            sectionTable.Add(sidebarOptions);

            AddSidebarOption("Prize List:", nameof(SidebarModel.PrizesAndPlayersPosition));
            AddSidebarOption("Prize Pool & Entries:", nameof(SidebarModel.PrizePoolPosition));
            AddSidebarOption("Players & Avg Stack:", nameof(SidebarModel.PlayersAvgStackPosition));
            AddSidebarOption("Time to Next Break:", nameof(SidebarModel.TimeToNextBreakPosition));
            AddSidebarOption("Chip Set:", nameof(SidebarModel.ChipSetPosition));
            AddSidebarOption("Poker Hand Rankings:", nameof(SidebarModel.HandRankingsPosition));
            AddSidebarOption("Call the Clock:", nameof(SidebarModel.CallTheClockPosition));

            XView leftWidthHeading = Theme2.HeadingDarkDivider("Left Sidebar Width");
            // The top margin is removed because this heading sits directly under the sidebar
            // table.
            leftWidthHeading.Margins = leftWidthHeading.Margins.WithTopSetTo(0);
            sectionTable.Add(leftWidthHeading);
            XLinearLayoutView leftWidthOptions = new XLinearLayoutView(XOrientation.Horizontal);
            leftWidthOptions.Add(new XRadioButtonView("Narrow"));
            leftWidthOptions.Add(new XRadioButtonView("Default"));
            leftWidthOptions.Add(new XRadioButtonView("Wide"));
            leftWidthOptions.Add(new XRadioButtonView("Widest"));
            leftWidthOptions.Padding = new XThickness(Theme.LeftIndent + 6, 3, 0, 3);
            XRadioButtonGroup leftWidthGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(SidebarWidthType)));
            // Buttons join the group in the order they were added to the row. Narrow through
            // Widest become indexes 0 to 3, which the converter maps to SidebarWidthType.
            leftWidthGroup.AddRadioButtonsFrom(leftWidthOptions);
            leftWidthGroup.BindToSource(nameof(XCheckedGroup.CheckedIndexEnum), BlindsModel, nameof(BlindsModel.LeftSidebarWidth));
            sectionTable.Add(leftWidthOptions);

            XView rightWidthHeading = Theme2.HeadingDivider("Right Sidebar Width");
            sectionTable.Add(rightWidthHeading);
            XLinearLayoutView rightWidthOptions = new XLinearLayoutView(XOrientation.Horizontal);
            rightWidthOptions.Add(new XRadioButtonView("Narrow"));
            rightWidthOptions.Add(new XRadioButtonView("Default"));
            rightWidthOptions.Add(new XRadioButtonView("Wide"));
            rightWidthOptions.Add(new XRadioButtonView("Widest"));
            rightWidthOptions.Padding = new XThickness(Theme.LeftIndent + 6, 3, 0, 3);
            XRadioButtonGroup rightWidthGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(SidebarWidthType)));
            rightWidthGroup.AddRadioButtonsFrom(rightWidthOptions);
            rightWidthGroup.BindToSource(nameof(XCheckedGroup.CheckedIndexEnum), BlindsModel, nameof(BlindsModel.RightSidebarWidth));
            sectionTable.Add(rightWidthOptions);
            
            XView playerNameDisplayFormatHeading = Theme2.HeadingDarkDivider("Show Player Names as");
            sectionTable.Add(playerNameDisplayFormatHeading);
            XLinearLayoutView playerNameRadioButtons = new XLinearLayoutView(XOrientation.Horizontal);
            playerNameRadioButtons.Add(new XRadioButtonView("Nickname"));
            playerNameRadioButtons.Add(new XRadioButtonView("First & Last Name"));
            playerNameRadioButtons.Add(new XRadioButtonView("First Name Only"));
            playerNameRadioButtons.Padding = new XThickness(Theme.LeftIndent + 6, 3, 0, 3);
            XRadioButtonGroup playerNameGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(PlayerNameFormat)));
            // The name formats are indexed in display order, from Nickname to First Name Only, for
            // the PlayerNameFormat converter.
            playerNameGroup.AddRadioButtonsFrom(playerNameRadioButtons);
            playerNameGroup.BindToSource(nameof(XCheckedGroup.CheckedIndexEnum), BlindsModel.SidebarModel, nameof(SidebarModel.PlayerNameFormat));
            sectionTable.Add(playerNameRadioButtons);
        }

        /// <summary>
        /// Creates the "Colors" section which sets colors for the text and background.
        /// The background can optionally be set to a static background image.
        /// </summary>
        private void AddColoursAndBackgroundSection()
        {
            XTableLayoutView sectionTable;
            AddExpandableSection($@"{XLang.COLORS} and Background", nameof(DisplaySettingsPageModel.ColoursSectionExpanded), out sectionTable);
           
            // TEXT COLOR
            sectionTable.Add(Theme2.Heading($@"Text {XLang.COLOR}"));
            _textColorTable = ColorTable();
            _textColorTable.Click += _textColorTable_Click;
            sectionTable.Add(_textColorTable);

            // Custom text color
            _customTextColorTable = CustomColorTable("Custom Text:", Theme.CustomBlindsDisplayTextColor, out _customTextColorSquare);
            _customTextColorTable.Click += _customTextColorTable_Click;
            sectionTable.Add(_customTextColorTable);

            // BACKGROUND COLOR
            sectionTable.Add(Theme2.Heading($@"Background {XLang.COLOR}"));
            _backColorTable = ColorTable();
            _backColorTable.Click += _backColorTable_Click;
            sectionTable.Add(_backColorTable);

            // Custom background color 
            _customBackColorTable = CustomColorTable("Custom Background:", Theme.CustomBlindsDisplayBackColor, out _customBackColorSquare);
            _customBackColorTable.Click += _customBackColorTable_Click;
            sectionTable.Add(_customBackColorTable);

            // BACKGROUND IMAGE
            sectionTable.Add(Theme2.Heading("Background Image"));

            XImageView thumbnailImageView = new XImageView();
            thumbnailImageView.Margins = new XThickness(12, 0);
            thumbnailImageView.ImageBorderSize = 1;
            // The thumbnail is kept at a 3:2 ratio of the font size. For example, a 20 pixel font
            // gives a 60 by 40 thumbnail.
            thumbnailImageView.OverrideImageSize = new Size(FontSizePixels * 3, FontSizePixels * 2);
            thumbnailImageView.BackColor = Color.White;

            XRadioButtonView noBackgroundImage = new XRadioButtonView("None");
            XRadioButtonView backgroundImage = new XRadioButtonView("Image:");

            XTableLayoutView imageTable = new XTableLayoutView();
            imageTable.SetCellView(0, 0, backgroundImage);
            imageTable.SetCellView(0, 1, thumbnailImageView);

            XLinearLayoutView optionsView = new XLinearLayoutView(XOrientation.Vertical);
            optionsView.Padding = new XThickness(12, 3);
            optionsView.Add(noBackgroundImage);
            optionsView.Add(imageTable);

            // Index 0 is None and index 1 is Image, following the order in which the buttons are
            // added to the group.
            XRadioButtonGroup optionsGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(XBackgroundImageSource)));
            optionsGroup.Add(noBackgroundImage);
            optionsGroup.Add(backgroundImage);
            sectionTable.Add(optionsView);

            thumbnailImageView.Click += (s, e) =>
            {
                // Tapping the thumbnail selects the Image option before it opens the image picker
                // page.
                optionsGroup.CheckedIndex = 1;
                ControlsViewModel.NavigateTo(XPageViewType.BackgroundImage, true);
            };

            optionsGroup.BindToSource(nameof(XCheckedGroup.CheckedIndexEnum), BlindsModel, nameof(BlindsViewModel.BackgroundImageSource));

            // The thumbnail reloads whenever the image name changes. A load failure is logged so
            // that it does not stop the section from being built.
            Bind(BlindsModel, nameof(BlindsViewModel.BackgroundImageName), () =>
            {
                try
                {
                    thumbnailImageView.Image = XResources.LoadBackgroundImageThumbnail(BlindsModel.BackgroundImageName);
                }
                catch (Exception e)
                {
                    XLog.Error(e);
                }
            });
        }

        /// <summary>
        /// Creates the "Controls" section which configures various tapping/swiping actions to modify the blinds timer
        /// </summary>
        private void AddControlsSection()
        {
            XTableLayoutView sectionTable;
            AddExpandableSection("Controls", nameof(DisplaySettingsPageModel.ControlsSectionExpanded), out sectionTable);
            sectionTable.Add(Theme.Checkbox($"{XLang.SWIPE_DRAG} Blinds Display to toggle Full Screen\n(Alternative to {XLang.TAPPING_CLICKING.ToLower()} the Small/Big Blinds)", BlindsModel, nameof(BlindsViewModel.SwipeForFullScreen)));
            sectionTable.Add(Theme.Checkbox($"{XLang.TAP_CLICK} Remaining Level Time to Start/Pause", BlindsModel, nameof(BlindsViewModel.TapTimeToStartPause)));
            sectionTable.Add(Theme.Checkbox($"{XLang.TAP_CLICK} Previous/Next to change Level", BlindsModel, nameof(BlindsViewModel.TapPrevNextToChangeLevel)));
            sectionTable.Add(Theme.Checkbox($"{XLang.TAP_CLICK} Sidebar to view Settings", BlindsModel, nameof(BlindsViewModel.TapSidebarToViewSettings)));
            sectionTable.Add(Theme.Checkbox("Show the Reset Confirmation message box", BlindsModel, nameof(BlindsViewModel.EnableResetConfirmation)));
        }

        /// <summary>
        /// Creates the "Screen" section which configures keep screen on and immersive full screen mode
        /// </summary>
        private void AddScreenSection()
        {
            // Each setting is shown only when the native platform reports support for it. With no
            // support for either, the section is left out entirely.
            bool supportsKeepScreenOn = XPlatform.Native.SupportsKeepScreenOn;
            bool supportsImmersiveFullScreen = XPlatform.Native.SupportsImmersiveFullScreen;

            // The screen section is only shown when the platform supports one of its settings
            if (supportsKeepScreenOn || supportsImmersiveFullScreen)
            {
                AddExpandableSection("Screen", nameof(DisplaySettingsPageModel.ScreenSectionExpanded), out XTableLayoutView sectionTable);
                if (supportsKeepScreenOn)
                    sectionTable.Add(Theme.Checkbox("Keep Screen On", BlindsModel, nameof(BlindsViewModel.KeepScreenOn)));
                if (supportsImmersiveFullScreen)
                {
                    XView immersiveFullScreenCheckbox = Theme.Checkbox("Hide System/Navigation Bars in Full Screen mode", BlindsModel, nameof(BlindsViewModel.HideSystemBarsInFullScreenMode));
                    sectionTable.Add(immersiveFullScreenCheckbox);

                    // The setting is only visible while the user has the immersive full screen feature
                    Bind(BlindsModel, nameof(BlindsViewModel.UserSubscriptionLevel), () =>
                    {
                        immersiveFullScreenCheckbox.Visible = AppConfig.UserHasFeatureImmersiveFullScreen;
                    });
                }
            }
        }

        /// <summary>
        /// Creates a new expandable panel view in the shape of a horizontal accordion that expands its containing 
        /// section table when the panel is expanded. The section table is populated with the expanded content 
        /// on demand when the panel is expanded
        /// </summary>
        /// <param name="caption">A short caption or title to show on the panel</param>
        /// <param name="expandedPropertyName">A named object property to use to bind the expansion state in this UI to the data model</param>
        /// <param name="sectionTable">Returns a table layout view where the caller will add any section content</param>
        /// <param name="requiredSubscriptionLevel">If non-null, the panel can't be expanded if the user doesn't have a valid subscription level</param>
        /// <returns>The created expandable panel view</returns>
        private XExpandablePanelView AddExpandableSection(string caption, string expandedPropertyName, out XTableLayoutView sectionTable, AppSubscriptionLevel? requiredSubscriptionLevel = null)
        {
            XExpandablePanelView panel = NewExpandablePanelView(caption, out sectionTable, requiredSubscriptionLevel);
            // The expanded state is bound to the page model, so each section keeps its open or
            // closed state in that model.
            panel.BindToSource(nameof(XExpandablePanelView.Expanded), _displaySettingsPageModel, expandedPropertyName);
            _pageLayout.Add(panel);
            // Every section shares the SectionPadding set in the constructor.
            sectionTable.Padding = SectionPadding;
            return panel;
        }
    
        /// <summary>
        /// Generates a color selection table with one button per common rather basic color.
        /// </summary>
        /// <returns>The created color table</returns>
        private XTableLayoutView ColorTable()
        {
            XTableLayoutView colorTable = new XTableLayoutView();
            colorTable.WidthFillParent = true;
            colorTable.Margins = new XThickness(Theme.LeftIndent, 0, 0, 0);
            // Each preset takes the next column in turn. SetAllColumnWidths(1) gives every column
            // an equal share of the full width.
            int column = 0;
            colorTable.SetCellView(0, column++, ColorSquare(Color.Black));
            colorTable.SetCellView(0, column++, ColorSquare(Color.DimGray));
            colorTable.SetCellView(0, column++, ColorSquare(Color.White));
            colorTable.SetCellView(0, column++, ColorSquare(Color.Red));
            colorTable.SetCellView(0, column++, ColorSquare(Color.Maroon));
            colorTable.SetCellView(0, column++, ColorSquare(Color.Green));
            colorTable.SetCellView(0, column++, ColorSquare(Color.Olive));
            colorTable.SetCellView(0, column++, ColorSquare(Color.Blue));
            colorTable.SetCellView(0, column++, ColorSquare(Color.Teal));
            colorTable.SetAllColumnWidths(1);
            return colorTable;
        }

        /// <summary>
        /// Generates a small colored square of the specified selectable color
        /// </summary>
        /// <param name="c">The color of the square</param>
        /// <param name="minWidth">The minimum width in pixels</param>
        /// <returns>The colored square view</returns>
        private XView ColorSquare(Color c, int minWidth = 0)
        {
            XTextView view = new XTextView();
            view.Name = nameof(ColorSquare);
            view.Text = " "; // Needed to fill the height
            view.FillParent = true;
            view.BorderColor = Color.DarkGray;
            view.BordersAll = 1;
            view.BackColor = c;
            view.MinimumContentWidth = minWidth;
            return view;
        }
        
        /// <summary>
        /// Generates a color selection table with one customizable color via the CustomButton
        /// </summary>
        /// <param name="buttonText">A caption for the custom color option; it is not displayed</param>
        /// <param name="selectedColor">The color of the color square</param>
        /// <param name="customColorSquare">Returns the color square</param>
        /// <returns>The created color table view with the color square and button</returns>
        private XTableLayoutView CustomColorTable(string buttonText, Color selectedColor, out XView customColorSquare)
        {
            XTableLayoutView colorTable = new XTableLayoutView();
            colorTable.Margins = new XThickness(9, 0, 0, 0);
            colorTable.Padding = new XThickness(0, 3, 0, 6);

            XTextView customText = new XTextView("Custom:");
            customText.Margins = customText.Margins.WithLeftSetTo(12);
            customText.HeightFillParent = true;
            customText.TextAlign = XContentAlignment.MiddleRight;

            // The custom square is given a minimum width of three font heights so it stays visible
            // beside the label and button. For example, a 16 pixel font gives 48 pixels.
            customColorSquare = ColorSquare(selectedColor, Font.Height * 3);
            customColorSquare.Margins = customColorSquare.Margins.WithLeftSetTo(8);

            // The spaces around "Edit" widen the button's clickable area.
            XCustomButton button = new XCustomButton("Edit", " Edit ");
            button.Margins = button.Margins.WithLeftSetTo(6);

            int column = 0;
            colorTable.SetCellView(0, column++, customText);
            colorTable.SetCellView(0, column++, customColorSquare);
            colorTable.SetCellView(0, column++, button);
            return colorTable;
        }
        
        private void _backColorTable_Click(object sender, XViewUIEventArgs e)
        {
            // Clicks arrive at the whole table. Only a colour square, which is an XTextView,
            // carries a colour to apply.
            if (!(e.OriginatingView is XTextView)) return;
            Theme.BlindsDisplayBackColor = e.OriginatingView.BackColor;
        }

        private void _customBackColorTable_Click(object sender, XViewUIEventArgs e)
        {
            // The button opens the colour editor page. Its static ChooseBackgroundColour and
            // OriginalColor fields must be set before navigating, because that page reads them to
            // know which colour it edits.
            if (e.OriginatingView is XCustomButton)
            {
                BlindsDisplayColoursPage.ChooseBackgroundColour = true;
                BlindsDisplayColoursPage.OriginalColor = Theme.BlindsDisplayBackColor;
                ControlsViewModel.CurrentPage = XPageViewType.BlindsDisplayColours;
            }
            else if (e.OriginatingView is XTextView)
            {
                Theme.BlindsDisplayBackColor = e.OriginatingView.BackColor;
            }
        }

        private void _textColorTable_Click(object sender, XViewUIEventArgs e)
        {
            if (!(e.OriginatingView is XTextView)) return;
            Theme.BlindsDisplayTextColor = e.OriginatingView.BackColor;
        }

        private void _customTextColorTable_Click(object sender, XViewUIEventArgs e)
        {
            // Same flow as the background table, but ChooseBackgroundColour is set to false so the
            // editor changes the text colour.
            if (e.OriginatingView is XCustomButton)
            {
                BlindsDisplayColoursPage.ChooseBackgroundColour = false;
                BlindsDisplayColoursPage.OriginalColor = Theme.BlindsDisplayTextColor;
                ControlsViewModel.CurrentPage = XPageViewType.BlindsDisplayColours;
            }
            else if (e.OriginatingView is XTextView)
            {
                Theme.BlindsDisplayTextColor = e.OriginatingView.BackColor;
            }
        }

        /// <summary>
        /// Updates the selection state of the text and background color squares
        /// based on the current theme
        /// </summary>
        protected override void OnThemeColorsChanged()
        {
            // This can be called before the first appearance has built the colour tables. Nothing
            // is marked until then, and the posted call at the end of the build catches up.
            if (_backColorTable == null) return;
            SuspendLayout();
            // Colours are compared by ARGB value, not with Color equality. Color equality also
            // compares the known-colour name, so Color.Black would not equal a colour built from
            // the ARGB value 255, 0, 0, 0.
            int backColor = Theme.BlindsDisplayBackColor.ToArgb();
            int textColor = Theme.BlindsDisplayTextColor.ToArgb();

            // Background

            bool customBackColorSelected = true;
            foreach (XView view in _backColorTable.ChildViews)
            {
                if (view.BackColor.ToArgb() == backColor)
                {
                    SetColorSquareSelected(view, true);
                    customBackColorSelected = false;
                }
                else
                {
                    SetColorSquareSelected(view, false);
                }
            }
            // The custom square is recoloured on every theme change, so it follows the stored
            // custom colour even when that colour is not the active one.
            _customBackColorSquare.BackColor = Theme.CustomBlindsDisplayBackColor;
            SetColorSquareSelected(_customBackColorSquare, customBackColorSelected);

            // Text

            bool customTextColorSelected = true;
            foreach (XView view in _textColorTable.ChildViews)
            {
                if (view.BackColor.ToArgb() == textColor)
                {
                    SetColorSquareSelected(view, true);
                    customTextColorSelected = false;
                }
                else
                {
                    SetColorSquareSelected(view, false);
                }
            }
            _customTextColorSquare.BackColor = Theme.CustomBlindsDisplayTextColor;
            SetColorSquareSelected(_customTextColorSquare, customTextColorSelected);
            ResumeLayout();
        }

        /// <summary>
        /// Margin plus border is 5 in both states: 0 + 5 when selected and 4 + 1 when not. This
        /// keeps a square from shifting or resizing when its selection changes.
        /// </summary>
        private void SetColorSquareSelected(XView view, bool selected)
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
    }
}
