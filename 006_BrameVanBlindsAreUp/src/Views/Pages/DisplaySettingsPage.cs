/*
 * Builds a settings page of collapsible sections whose checkboxes, radio groups and colour squares
 * read and write display options on BlindsModel, its SidebarModel and Theme. The constructor shows
 * only a loading message. OnFirstAppearanceBackgroundThread then builds the sections in order
 * through AddExpandableSection, which binds each section's expanded state to
 * DisplaySettingsPageModel and appends it to the page layout. Colour clicks write a preset
 * square's BackColor into Theme. OnThemeColorsChanged then marks whichever square matches the
 * current colour, and falls back to the custom square. The colour tables stay null until their
 * section is built, so that method does nothing before then.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Drawing;

using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.Views.Pages.Players;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;

namespace BrameVan.BlindsAreUp.Views.Pages
{
  public partial class DisplaySettingsPage : BaseNavPage
  {
    /// <summary>
    /// Caption built by appending to the localized colour word; it is also the title passed for the
    /// colours section.
    /// </summary>
    public static readonly string CaptionColours = XLang.COLORS + " and Background";

    /// <summary>
    /// Root scrolling layout; AddExpandableSection appends every section to it, so the order of the
    /// AddSection calls is the on-screen order.
    /// </summary>
    XLinearLayoutView
      _pageLayout;

    /// <summary>
    /// Supplies the properties that each section's Expanded state is bound to, looked up by the
    /// names passed to AddExpandableSection.
    /// </summary>
    DisplaySettingsPageModel
      _displaySettingsPageModel;

    /// <summary>
    /// Null until AddColoursAndBackgroundSection runs; OnThemeColorsChanged tests _backColorTable
    /// for null to know whether these exist yet.
    /// </summary>
    XTableLayoutView
      _backColorTable,
      _customBackColorTable;

    /// <summary>
    /// Stored so OnThemeColorsChanged can recolour it with the custom background colour and mark it
    /// selected.
    /// </summary>
    XView
      _customBackColorSquare;

    XTableLayoutView
      _textColorTable,
      _customTextColorTable;

    /// <summary>
    /// Stored so OnThemeColorsChanged can recolour it with the custom text colour and mark it
    /// selected.
    /// </summary>
    XView
      _customTextColorSquare;

    /// <summary>
    /// Applied to every section's content table by AddExpandableSection.
    /// </summary>
    readonly XThickness SectionPadding = new XThickness(0, 6, 3, 6);

    public DisplaySettingsPage(XPageViewType type, XPagesViewModel pagesModel)
      : base(type, pagesModel)
    {
      Title = "Display Settings";

      _pageLayout = new XLinearLayoutView("PageLayout");
      _pageLayout.VerticalScrolling = true;

      // Placeholder shown while the sections are built; OnFirstAppearanceBackgroundThread removes
      // it after the last section is added.
      AddLoadingMessage(_pageLayout, null);

      _displaySettingsPageModel = pagesModel.DisplaySettingsPageModel;

      ContentView = _pageLayout;
    }

    protected override void OnFirstAppearanceBackgroundThread()
    {
      AddSection(_pageLayout, AddMainDisplaySection);

      AddSection(_pageLayout, AddSidebarsSection);

      AddSection(_pageLayout, AddColoursAndBackgroundSection);

      AddSection(_pageLayout, AddControlsSection);

      AddSection(_pageLayout, AddScreenSection);

      RemoveLoadingMessage(_pageLayout);

      // Posted rather than called directly, so the colour squares are marked on the UI thread,
      // after all sections, including the colour tables, exist.
      XObject.PostToUIThread(OnThemeColorsChanged);
    }

    void AddMainDisplaySection()
    {
      // Each checkbox is bound to the named BlindsModel property, so toggling it writes the option
      // straight to the model.
      AddExpandableSection("Timer", "MainDisplaySectionExpanded", out XTableLayoutView p);

      p.Add(Theme.Checkbox("Tournament Title", BlindsModel, nameof(XBlindsModel.ShowMainTitle)));

      p.Add(Theme.Checkbox("Current Level Number", BlindsModel, nameof(XBlindsModel.ShowCurrentLevelNumber)));

      p.Add(Theme.Checkbox("Previous and Next Blinds", BlindsModel, nameof(XBlindsModel.ShowPrevNextBlinds)));

      p.Add(Theme.Checkbox("Upcoming Break Messages", BlindsModel, nameof(XBlindsModel.ShowUpcomingBreaks)));

      p.Add(Theme.Checkbox("Shadows on Timer/Blinds Text", BlindsModel, nameof(XBlindsModel.ShadowsOnText)));

      p.Add(Theme.Checkbox("Outlined Timer/Blinds Text", BlindsModel, nameof(XBlindsModel.OutlineText)));
    }

    void AddSidebarsSection()
    {
      // Grid with a header row 0, then one row per component: name, Off, Left, Right, and an edit
      // button column.
      var sidebarOptions = new XTableLayoutView
      {
        DefaultCellAlignment = XContentAlignment.Fill
      };

      AddExpandableSection("Sidebars", "SidebarSectionExpanded", out XTableLayoutView p);

      // Header text padding: the component-name column gets more than the position columns.
      const int wide = 12;
      const int narrow = 6;

      sidebarOptions.SetCellView(0, 0, NewSidebarComponentText("Component", wide), XContentAlignment.MiddleLeft);
      sidebarOptions.SetCellView(0, 1, NewSidebarComponentText("Off", narrow));
      sidebarOptions.SetCellView(0, 2, NewSidebarComponentText("Left", narrow));
      sidebarOptions.SetCellView(0, 3, NewSidebarComponentText("Right", narrow));
      // Column 4 has no header; only custom components place an edit button there.
      sidebarOptions.SetCellView(0, 4, null);
      sidebarOptions.SetColumnWidths(-2, -1, -1, -1, -1);

      p.Add(sidebarOptions);

      // Appends one row per call, using RowCount as the new index (the first component lands on
      // row 1, under the header). The three radio buttons join the group in Off, Left, Right
      // order, and the group's index is converted through the SidebarPosition enum. Column order
      // therefore decides which position each button writes to the component's property in
      // SidebarModel.
      void AddSidebarComponent(SidebarComponentType component)
      {
        var group = new XRadioButtonGroup(new XEnumIntConverter(typeof(SidebarPosition)));

        int row = sidebarOptions.RowCount;

        sidebarOptions.SetCellView(row, 0, NewSidebarHeading(SidebarModel.GetComponentTitle(component)));
        // sepLine puts a separator border on the Off and Right cells but not on Left.
        sidebarOptions.SetCellView(row, 1, group.Add(NewSidebarPositionOption(sepLine: true)));
        sidebarOptions.SetCellView(row, 2, group.Add(NewSidebarPositionOption(sepLine: false)));
        sidebarOptions.SetCellView(row, 3, group.Add(NewSidebarPositionOption(sepLine: true)));

        // Only custom components get an edit button; other rows leave column 4 empty.
        if (SidebarModel.IsCustomSidebarComponent(component))
        {
          sidebarOptions.SetCellView(row, 4, NewEditButton(), XContentAlignment.MiddleCenter);
        }

        group.BindToSource(
          nameof(XRadioButtonGroup.CheckedIndexEnum),
          BlindsModel.SidebarModel,
          SidebarModel.GetComponentPositionPropertyName(component));

        // Local function captures this row's component, so each button opens the editor for its
        // own component.
        XCustomButton NewEditButton()
        {
          var b = Theme2.NewEditButton(() => OnEditComponentClicked(component));
          b.Margins = new XThickness(6, 0);
          return b;
        }
      }

      // The order of these calls is the row order of the table.
      AddSidebarComponent(SidebarComponentType.PrizesAndPlayers);
      AddSidebarComponent(SidebarComponentType.PrizePool);
      AddSidebarComponent(SidebarComponentType.Custom1);
      AddSidebarComponent(SidebarComponentType.PlayersAvgStack);
      AddSidebarComponent(SidebarComponentType.TimeToNextBreak);
      AddSidebarComponent(SidebarComponentType.Custom2);
      AddSidebarComponent(SidebarComponentType.ChipSet);
      AddSidebarComponent(SidebarComponentType.HandRankings);
      AddSidebarComponent(SidebarComponentType.CallTheClock);

      XView sidebarWidthHeading = Theme2.HeadingDarkDivider("Left Sidebar Width", 12);
      // Top margin cleared so the heading sits right under the component table.
      sidebarWidthHeading.Margins = sidebarWidthHeading.Margins.WithTopSetTo(0);
      p.Add(sidebarWidthHeading);

      XLinearLayoutView leftSidebarOptions = new XLinearLayoutView(XOrientation.Horizontal);
      leftSidebarOptions.Add(new XRadioButtonView("Narrow"));
      leftSidebarOptions.Add(new XRadioButtonView("Default"));
      leftSidebarOptions.Add(new XRadioButtonView("Wide"));
      leftSidebarOptions.Add(new XRadioButtonView("Widest"));
      leftSidebarOptions.Padding = new XThickness(Theme.LeftIndent + 6, 3, 0, 3);
      // The group takes its four buttons from the layout, and its index is converted through
      // SidebarWidthType, so the button order Narrow, Default, Wide, Widest decides which width
      // each button writes to LeftSidebarWidth.
      XRadioButtonGroup leftSidebarWidthOptionsGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(SidebarWidthType)));
      leftSidebarWidthOptionsGroup.AddRadioButtonsFrom(leftSidebarOptions);
      leftSidebarWidthOptionsGroup.BindToSource(nameof(XRadioButtonGroup.CheckedIndexEnum), BlindsModel, nameof(XBlindsModel.LeftSidebarWidth));
      p.Add(leftSidebarOptions);

      XView rightSidebarWidthHeading = Theme2.HeadingDivider("Right Sidebar Width");
      p.Add(rightSidebarWidthHeading);

      XLinearLayoutView rightSidebarOptions = new XLinearLayoutView(XOrientation.Horizontal);
      rightSidebarOptions.Add(new XRadioButtonView("Narrow"));
      rightSidebarOptions.Add(new XRadioButtonView("Default"));
      rightSidebarOptions.Add(new XRadioButtonView("Wide"));
      rightSidebarOptions.Add(new XRadioButtonView("Widest"));
      rightSidebarOptions.Padding = new XThickness(Theme.LeftIndent + 6, 3, 0, 3);
      // Same construction as the left width group, but bound to RightSidebarWidth.
      XRadioButtonGroup rightSidebarWidthOptionsGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(SidebarWidthType)));
      rightSidebarWidthOptionsGroup.AddRadioButtonsFrom(rightSidebarOptions);
      rightSidebarWidthOptionsGroup.BindToSource(nameof(XRadioButtonGroup.CheckedIndexEnum), BlindsModel, nameof(XBlindsModel.RightSidebarWidth));
      p.Add(rightSidebarOptions);

      XView playerNameFormatHeading = Theme2.HeadingDarkDivider("Show Player Names as", 12);
      p.Add(playerNameFormatHeading);

      // Reuses the name-format controls from the player database page, bound here to
      // SidebarModel.PlayerNameFormat.
      var playerNameFormatSection =
        PlayerDatabaseSettingsPage.NewBlindsDisplayNameFormatSection(BlindsModel.SidebarModel, nameof(SidebarModel.PlayerNameFormat));

      p.Add(playerNameFormatSection);
    }

    void OnEditComponentClicked(SidebarComponentType component)
    {
      // The component travels under the key "SidebarComponentType" so the edit page knows which
      // one to open.
      ControlsViewModel.NavigateTo(
        XPageViewType.EditSidebarComponent,
        new Dictionary<string, object> { { "SidebarComponentType", component } });
    }

    void AddColoursAndBackgroundSection()
    {
      AddExpandableSection(CaptionColours, nameof(DisplaySettingsPageModel.ColoursSectionExpanded), out XTableLayoutView p);

      p.Add(Theme2.Heading("Text"));
      // Click is handled on the whole table; the handler filters by the view that originated the
      // click.
      _textColorTable = ColorTable();
      _textColorTable.Click += _textColorTable_Click;
      p.Add(_textColorTable);

      // The square starts with the current custom text colour and is returned through out, so
      // OnThemeColorsChanged can refresh it later.
      _customTextColorTable = CustomColorTable("Custom Text:", Theme.CustomBlindsDisplayTextColor, out _customTextColorSquare);
      _customTextColorTable.Click += _customTextColorTable_Click;
      p.Add(_customTextColorTable);

      p.Add(Theme2.Heading("Background"));
      _backColorTable = ColorTable();
      _backColorTable.Click += _backColorTable_Click;
      p.Add(_backColorTable);

      _customBackColorTable = CustomColorTable("Custom Background:", Theme.CustomBlindsDisplayBackColor, out _customBackColorSquare);
      _customBackColorTable.Click += _customBackColorTable_Click;
      p.Add(_customBackColorTable);

      p.Add(Theme2.Heading("Background Image"));

      // The thumbnail is sized in font heights: with FontSizePixels of 16 it becomes 48 by 32
      // pixels (3×16 by 2×16).
      const float imageViewHeight = 2; // lines
      const float imageViewWidth = 3; // lines

      var thumbnailImageView = new XImageView
      {
        Margins = new XThickness(12, 0),
        ImageBorderSize = 1,
        OverrideImageSize = new Size(FontSizePixels * (int)imageViewWidth, FontSizePixels * (int)imageViewHeight),
        BackColor = Color.White,
      };

      XRadioButtonView imageOption = new XRadioButtonView("None"),
        imageFromGalleryOption = new XRadioButtonView("Image:");

      var imageTable = new XTableLayoutView();
      imageTable.SetCellView(0, 0, imageFromGalleryOption);
      imageTable.SetCellView(0, 1, thumbnailImageView);

      var ll = new XLinearLayoutView(XOrientation.Vertical)
      {
        Padding = new XThickness(12, 3)
      };
      ll.Add(imageOption);
      ll.Add(imageTable);

      // Index 0 is None and index 1 is Image, converted through XBackgroundImageSource before
      // reaching BackgroundImageSource.
      var optionsGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(XBackgroundImageSource)));
      optionsGroup.Add(imageOption);
      optionsGroup.Add(imageFromGalleryOption);

      p.Add(ll);

      thumbnailImageView.Click += (s, e) =>
      {
        // Selecting the image option first means BackgroundImageSource is set to the image choice
        // before the picker page opens.
        optionsGroup.CheckedIndex = 1;
        ControlsViewModel.NavigateTo(XPageViewType.BackgroundImage);
      };

      optionsGroup.BindToSource(nameof(XRadioButtonGroup.CheckedIndexEnum), BlindsModel, nameof(XBlindsModel.BackgroundImageSource));

      // Loads the thumbnail inside Task.Run so file work stays off the UI thread, then assigns it
      // after the await. Exceptions are logged here, because an async void method has no caller to
      // observe them.
      async void UpdateThumbnailDisplay()
      {
        try
        {
          XBitmap image = null;
          await Task.Run(() => image = XResources.LoadBackgroundImageThumbnail(BlindsModel.BackgroundImageName));
          thumbnailImageView.Image = image;
        }
        catch (Exception ex)
        {
          XLog.Error(ex);
        }
      }

      // Ties the thumbnail refresh to BackgroundImageName on BlindsModel.
      BindAndRunNow(BlindsModel, nameof(XBlindsModel.BackgroundImageName), UpdateThumbnailDisplay);
    }

    void AddControlsSection()
    {
      AddExpandableSection("Controls", "ControlsSectionExpanded", out XTableLayoutView p);

      // The newline splits the label onto two lines, with the alternative gesture explained on the
      // second.
      p.Add(Theme.Checkbox(XLang.SWIPE_DRAG + " Blinds Display to toggle Full Screen\n" +
        "(Alternative to " + XLang.TAPPING_CLICKING.ToLower() + " the Small/Big Blinds)",
        BlindsModel, nameof(XBlindsModel.SwipeForFullScreen)));

      p.Add(Theme.Checkbox(XLang.TAP_CLICK + " Remaining Level Time to Start/Pause", BlindsModel, nameof(XBlindsModel.TapTimeToStartPause)));

      p.Add(Theme.Checkbox(XLang.TAP_CLICK + " Previous/Next to change Level", BlindsModel, nameof(XBlindsModel.TapPrevNextToChangeLevel)));

      p.Add(Theme.Checkbox(XLang.TAP_CLICK + " Sidebar to view Settings", BlindsModel, nameof(XBlindsModel.TapSidebarToViewSettings)));

      p.Add(Theme.Checkbox("Show the Reset Confirmation message box", BlindsModel, nameof(XBlindsModel.EnableResetConfirmation)));
    }

    void AddScreenSection()
    {
      bool keepScreenOnSupported = XPlatform.Native.SupportsKeepScreenOn;
      bool hideSystemBarsSupported = XPlatform.Native.SupportsHideSystemBars;

      // The section is only created when the platform supports at least one feature, and each
      // checkbox only for a feature it supports.
      if (keepScreenOnSupported || hideSystemBarsSupported)
      {
        AddExpandableSection("Screen", "ScreenSectionExpanded", out XTableLayoutView p);

        if (keepScreenOnSupported)
        {
          p.Add(Theme.Checkbox("Keep Screen On", BlindsModel, nameof(XBlindsModel.KeepScreenOn)));
        }

        if (hideSystemBarsSupported)
        {
          XView hideSystemBarsCheckbox =
            Theme.Checkbox("Hide System/Navigation Bars in Full Screen mode",
            BlindsModel, nameof(XBlindsModel.HideSystemBarsInFullScreenMode));

          p.Add(hideSystemBarsCheckbox);

          // Bound to the subscription level by name. The checkbox is always added but hidden while
          // the user lacks the feature, and its visibility is rechecked against AppConfig.
          BindAndRunNow(BlindsModel, "UserSubscriptionLevel", () =>
          {
            hideSystemBarsCheckbox.Visible = AppConfig.UserHasFeatureHideSystemBars;
          });
        }
      }
    }

    /// <summary>
    /// Creates the panel and content table, binds Expanded to the page model property named by
    /// expandedPropertyName, appends the panel to _pageLayout and pads the table.
    /// </summary>
    XExpandablePanelView AddExpandableSection(string text, string expandedPropertyName, out XTableLayoutView contentTable)
    {
      var ep = NewExpandablePanelView(text, out contentTable);
      ep.BindToSource(nameof(XExpandablePanelView.Expanded), _displaySettingsPageModel, expandedPropertyName);
      _pageLayout.Add(ep);
      contentTable.Padding = SectionPadding;
      return ep;
    }

    /// <summary>
    /// One row of nine preset squares in columns 0 to 8. The colour exists only as each square's
    /// BackColor, which the click handlers read back.
    /// </summary>
    XTableLayoutView ColorTable()
    {
      var v = new XTableLayoutView
      {
        WidthFillParent = true,
        Margins = new XThickness(Theme.LeftIndent, 0, 0, 0),
      };

      int index = 0;

      v.SetCellView(0, index++, ColorSquare(System.Drawing.Color.Black));
      v.SetCellView(0, index++, ColorSquare(System.Drawing.Color.DimGray));
      v.SetCellView(0, index++, ColorSquare(System.Drawing.Color.White));
      v.SetCellView(0, index++, ColorSquare(System.Drawing.Color.Red));
      v.SetCellView(0, index++, ColorSquare(System.Drawing.Color.Maroon));
      v.SetCellView(0, index++, ColorSquare(System.Drawing.Color.Green));
      v.SetCellView(0, index++, ColorSquare(System.Drawing.Color.Olive));
      v.SetCellView(0, index++, ColorSquare(System.Drawing.Color.Blue));
      v.SetCellView(0, index++, ColorSquare(System.Drawing.Color.Teal));

      v.SetAllColumnWidths(1);

      return v;
    }

    /// <summary>
    /// A bordered single-space XTextView coloured by BackColor; the click handlers recognize
    /// squares by that view type.
    /// </summary>
    XView ColorSquare(System.Drawing.Color color, int minimumContentWidth = 0)
    {
      return new XTextView
      {
        Name = "ColorSquare",
        Text = " ",
        FillParent = true,
        BorderColor = System.Drawing.Color.DarkGray,
        BordersAll = 1,
        BackColor = color,
        MinimumContentWidth = minimumContentWidth
      };
    }

    /// <summary>
    /// One row: right-aligned "Custom:" label, a colour square at least three font heights wide,
    /// and an Edit button.
    /// </summary>
    XTableLayoutView CustomColorTable(string text1, System.Drawing.Color color, out XView colorSquare)
    {
      var t = new XTableLayoutView
      {
        Margins = new XThickness(9, 0, 0, 0),
        Padding = new XThickness(0, 3, 0, 6)
      };

      XTextView customLabel = new XTextView("Custom:");
      customLabel.Margins = customLabel.Margins.WithLeftSetTo(12);
      customLabel.HeightFillParent = true;
      customLabel.TextAlign = XContentAlignment.MiddleRight;

      colorSquare = ColorSquare(color, Font.Height * 3);
      colorSquare.Margins = colorSquare.Margins.WithLeftSetTo(8);

      var editButton = new XCustomButton("Edit", " Edit ");
      editButton.Margins = editButton.Margins.WithLeftSetTo(6);

      int col = 0;
      t.SetCellView(0, col++, customLabel);
      t.SetCellView(0, col++, colorSquare);
      t.SetCellView(0, col++, editButton);

      return t;
    }

    void _backColorTable_Click(object sender, XViewUIEventArgs e)
    {
      // Only clicks from a colour square count. Its BackColor becomes the display background;
      // clicks on the table's empty space are ignored.
      if (e.OriginatingView is XTextView)
      {
        // ColorSquare
        var c = e.OriginatingView.BackColor;
        Theme.BlindsDisplayBackColor = c;
      }
    }

    void _textColorTable_Click(object sender, XViewUIEventArgs e)
    {
      // Same filtering as the background table, but writes the display text colour.
      if (e.OriginatingView is XTextView) // ColorSquare
      {
        var c = e.OriginatingView.BackColor;
        Theme.BlindsDisplayTextColor = c;
      }
    }

    /// <summary>
    /// Marks the preset square whose colour equals the theme colour, otherwise the custom square.
    /// For example, a background of 0xFF000000 matches the Black square and clears
    /// customBackselected; a colour matching no preset leaves the custom square marked.
    /// </summary>
    protected override void OnThemeColorsChanged()
    {
      // Theme changes can arrive before the colours section is built; there is nothing to mark
      // until then.
      if (_backColorTable == null)
      {
        return;
      }

      SuspendLayout();

      // Colours are compared as ARGB integers, because Color equality also compares the name, so a
      // named Black would not equal an unnamed colour with the same value.
      int backColor = Theme.BlindsDisplayBackColor.ToArgb();
      int textColor = Theme.BlindsDisplayTextColor.ToArgb();

      bool customBackselected = true;

      foreach (var child in _backColorTable.ChildViews)
      {
        var c = child.BackColor;

        if (c.ToArgb() == backColor)
        {
          SetColorSquareSelected(child, true);
          customBackselected = false;
        }
        else
        {
          SetColorSquareSelected(child, false);
        }
      }

      // The custom square is recoloured on every call so it shows the current custom colour even
      // when a preset is selected.
      _customBackColorSquare.BackColor = Theme.CustomBlindsDisplayBackColor;
      SetColorSquareSelected(_customBackColorSquare, customBackselected);

      bool customTextselected = true;

      foreach (var child in _textColorTable.ChildViews)
      {
        var c = child.BackColor;

        if (c.ToArgb() == textColor)
        {
          SetColorSquareSelected(child, true);
          customTextselected = false;
        }
        else
        {
          SetColorSquareSelected(child, false);
        }
      }

      _customTextColorSquare.BackColor = Theme.CustomBlindsDisplayTextColor;
      SetColorSquareSelected(_customTextColorSquare, customTextselected);

      ResumeLayout();
    }

    /// <summary>
    /// Header cell for the sidebar table; hMargin becomes the first padding value, the others are
    /// fixed.
    /// </summary>
    internal static XView NewSidebarComponentText(string text, int hMargin = 6)
    {
      var t = new XTextView(text, true)
      {
        TextAlign = XContentAlignment.MiddleCenter,
        Padding = new XThickness(hMargin, 0, 6, 6)
      };

      return t;
    }

    internal static XView NewSidebarHeading(string text)
    {
      var t = Theme2.Text(text);
      t.TextAlign = XContentAlignment.MiddleLeft;
      t.Padding = new XThickness(18, 6, 9, 6);
      t.MarginsAll = 0;
      SidebarHeaderBorders(t, true);
      return t;
    }

    internal static XRadioButtonView NewSidebarPositionOption(bool sepLine = false)
    {
      var c = new XRadioButtonView
      {
        Padding = new XThickness(12, 6)
      };

      SidebarHeaderBorders(c, sepLine);

      return c;
    }

    /// <summary>
    /// Shared border style for sidebar cells: every cell gets the second border value, and sepLine
    /// adds the third. Headings always pass true.
    /// </summary>
    internal static void SidebarHeaderBorders(XView v, bool sepLine = false)
    {
      v.Borders = new XThickness(0, 1, sepLine ? 1 : 0, 0);
      v.BorderColor = Theme.LightBorderColor;
    }
  }
}
