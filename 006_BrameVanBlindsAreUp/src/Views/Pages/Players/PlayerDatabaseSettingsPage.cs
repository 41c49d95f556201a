/*
 * Builds a settings page with three collapsible panels: player name display formats, search
 * options and player flags. Two radio groups bind to name-format properties, one on the sidebar
 * model and one on this page. Changing the page's format writes it to the player database, and
 * that section is disabled until the write finishes. Another page can set the static
 * ScrollToSectionOnAppearing to have one panel expanded and scrolled into view on the next
 * appearance. Per-flag player counts are recomputed on a background task each time the page
 * appears and after a flag is cleared.
 */
using XLib.Views;
using XLib.Drawing;
using BrameVan.BlindsAreUp.ViewModels;
using static BrameVan.BlindsAreUp.Theme;
using System;
using XLib;
using System.Drawing;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Players.Views;
using System.Threading.Tasks;

namespace BrameVan.BlindsAreUp.Views.Pages.Players;

public class PlayerDatabaseSettingsPage : XPageBaseView
{
    XLinearLayoutView _pageLayout;
    XExpandablePanelView _nameFormatExpandableView;
    XExpandablePanelView _searchExpandableView;
    XExpandablePanelView _flagsExpandableView;

    /// <summary>
    /// These three parallel arrays are indexed by flagNum - 1, so flag 1 uses index 0. They are
    /// allocated in AddPlayerFlagsSection, which the constructor must run before OnAppearing reads
    /// them.
    /// </summary>
    int[] _playerFlagCounts;
    XTextView[] _flagPlayerFlagCountViews;
    XCustomButton[] _clearFlagButtons;

    public enum Section {None, NameFormat, SearchAndPlayerFlags}
    /// <summary>
    /// The value is static, so it can be set before the page instance is shown. It is consumed once
    /// and reset to None in OnAppearing.
    /// </summary>
    public static Section ScrollToSectionOnAppearing = Section.None;

    PlayerNameFormat ScreenPlayerNameFormat {
        // Nickname is the default returned when nothing has been set yet.
        get => Get(PlayerNameFormat.Nickname, nameof(ScreenPlayerNameFormat));
        set => Set(value, nameof(ScreenPlayerNameFormat));
    }

    bool EnableScreenNameFormatSection {
        get => GetBool(false, nameof(EnableScreenNameFormatSection));
        set => Set(value, nameof(EnableScreenNameFormatSection));
    }

    public PlayerDatabaseSettingsPage(XPageViewType pageType, XPagesViewModel pagesVM) : base(pageType, pagesVM) {
        Title = "Player Database Settings";

        _pageLayout = new XLinearLayoutView();

        _pageLayout.VerticalScrolling = true;

        AddNameFormatSection();
        AddSearchSection();
        AddPlayerFlagsSection();

        // The value is seeded from the database before Bind attaches the change handler.
        ScreenPlayerNameFormat = BlindsModel.PlayerDatabase.ListPlayerNameFormat;
        Bind(nameof(ScreenPlayerNameFormat), OnListPlayerNameFormatChanged);

        ContentView = _pageLayout; // Place layout in scroll view
    }
    /// <summary>
    /// This is async void because it overrides a void method. Only the flag count refresh at the
    /// end is awaited.
    /// </summary>
    public override async void OnAppearing() {
        base.OnAppearing();

        if (ScrollToSectionOnAppearing != Section.None)
        {
            if (ScrollToSectionOnAppearing == Section.NameFormat) {
                // Each panel's Expanded state is bound to this model property, so setting it opens
                // the panel. The scroll is posted to the UI thread so that it runs after this
                // handler returns rather than immediately.
                BlindsModel.DatabaseSettingsNameFormatSectionExpanded = true;
                XObject.PostToUIThread(() => {
                    _pageLayout.ScrollIntoViewVertical(_nameFormatExpandableView);
                });
            }
            else if (ScrollToSectionOnAppearing == Section.SearchAndPlayerFlags) {
                BlindsModel.DatabaseSettingsFlagsSectionExpanded = true;
                XObject.PostToUIThread(() => {
                    _pageLayout.ScrollIntoViewVertical(_flagsExpandableView);
                });
            }
            else {
                // Only reached if a new Section value is added without a matching branch above.
                XLog.InternalError($"Unsupported section '{ScrollToSectionOnAppearing}'.");
            }
            // The request is cleared so it applies only to this one appearance.
            ScrollToSectionOnAppearing = Section.None;
        }
        await UpdatePlayerCounts();
    }

    void AddNameFormatSection() {
        _nameFormatExpandableView = NewExpandablePanelView("Player Name Display Formats", out XTableLayoutView expandableContentView);
        // The expanded state is kept on BlindsModel, not on the page, so OnAppearing can open the
        // panel through the model.
        _nameFormatExpandableView.BindToSource("Expanded", BlindsModel, nameof(BlindsModel.DatabaseSettingsNameFormatSectionExpanded));

        expandableContentView.Add(Theme2.Heading("Blinds Display and League Stats"));
        // This section offers only the five single formats, because showNickname is false, and
        // writes the choice to SidebarModel.PlayerNameFormat.
        expandableContentView.Add(NewBlindsDisplayNameFormatSection(BlindsModel.SidebarModel, nameof(BlindsModel.SidebarModel.PlayerNameFormat)));

        expandableContentView.Add(Theme2.HeadingDivider("App Screens"));
        XView newScreenSectionView = NewScreenNameFormatSection(this, nameof(ScreenPlayerNameFormat));
        expandableContentView.Add(newScreenSectionView);

        // The property is set to true before binding Enabled to it, so the section starts enabled.
        // OnListPlayerNameFormatChanged then toggles it around the database update.
        EnableScreenNameFormatSection = true;
        newScreenSectionView.Bind(nameof(Enabled), this, nameof(EnableScreenNameFormatSection));

        _pageLayout.Add(_nameFormatExpandableView);
    }
    public static XTableLayoutView NewBlindsDisplayNameFormatSection(XObject bindToObject, string property) {
        XTableLayoutView layout = NewOptionsTable(showNickname: false);

        XRadioButtonGroup radioGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(PlayerNameFormat)));
        radioGroup.AddRadioButtonsFrom(layout);

        radioGroup.BindToSource("CheckedIndexEnum", bindToObject, property);

        return layout;
    }
    static XTableLayoutView NewScreenNameFormatSection(XObject bindToObject, string property) {
        XTableLayoutView layout = NewOptionsTable(showNickname: true);

        XRadioButtonGroup radioGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(PlayerNameFormat)));
        radioGroup.AddRadioButtonsFrom(layout);
        radioGroup.BindToSource("CheckedIndexEnum", bindToObject, property);

        return layout;
    }
    /// <summary>
    /// Puts a heading row at row 0, then appends one row per format in call order. With
    /// showNickname the table has seven option rows; without it, five.
    /// </summary>
    static XTableLayoutView NewOptionsTable(bool showNickname) {       
        XTextView NewHeading(string text) => new XTextView(text) {
            WidthFillParent = true,
            Borders = new XThickness(0, 0, 0, 1),
            BorderColor = LightBorderColor
        };
        XTableLayoutView layout = new XTableLayoutView();
        layout.SetColumnWidths(-2, -1);
        layout.SetCellView(0, 0, NewHeading("Format"));
        layout.SetCellView(0, 1, NewHeading("Example"));
        AddPlayerNameFormatOption(layout, "Nickname", PlayerNameFormat.Nickname);
        AddPlayerNameFormatOption(layout, "First & Last Name", PlayerNameFormat.FirstLastName);
        AddPlayerNameFormatOption(layout, "First Name Only", PlayerNameFormat.FirstNameOnly);
        AddPlayerNameFormatOption(layout, "First Name & Initial", PlayerNameFormat.FirstNameAndInitial);
        AddPlayerNameFormatOption(layout, "Initial & Last Name", PlayerNameFormat.InitialAndLastName);
        if (showNickname) {
            AddPlayerNameFormatOption(layout, "Nickname\nFirst & Last Name", PlayerNameFormat.NicknameThenFirstLastName);
            AddPlayerNameFormatOption(layout, "First & Last Name\nNickname", PlayerNameFormat.FirstLastNameThenNickname);
        }
        layout.Padding = new XThickness(LeftIndent + 6, 3, 0, 3);
        return layout;
    }
    static void AddPlayerNameFormatOption(XTableLayoutView layout, string name, PlayerNameFormat nameFormat) {
        // Using RowCount as the row index appends below every row already in the table, heading
        // included.
        int row = layout.RowCount;
        XRadioButtonView btn = new XRadioButtonView(name);
        btn.Margins = new XThickness(3, 6, 12, 3);
        layout.SetCellView(row, 0, btn, XContentAlignment.MiddleLeft);
        // The sample object uses the same property keys a player would, with
        // ScreenPlayerNameFormat set to this option. The example cell therefore shows "Johnny /
        // John Smith" rendered in the row's format.
        PlayerNameView playerName = new PlayerNameView(new XObject() {
            ["Nickname"] = "Johnny",
            ["FirstName"] = "John",
            ["LastName"] = "Smith",
            ["ScreenPlayerNameFormat"] = nameFormat
        });
        playerName.Margins = new XThickness(6, 0);
        // Clicking the example name checks the row's radio button, so the whole row acts as the
        // choice.
        playerName.Click += (s, e) => { btn.Checked = true; };
        layout.SetCellView(row, 1, playerName, XContentAlignment.MiddleLeft);
    }
    async void OnListPlayerNameFormatChanged() {
        // Disabling the bound screen section blocks another choice while the database applies the
        // format.
        EnableScreenNameFormatSection = false;
        await BlindsModel.PlayerDatabase.UpdateScreenPlayerNameFormatAsync(ScreenPlayerNameFormat);
        EnableScreenNameFormatSection = true;
    }
    void AddSearchSection() {
        _searchExpandableView = NewExpandablePanelView("Search", out XTableLayoutView expandableContentView);
        _searchExpandableView.BindToSource("Expanded", BlindsModel, nameof(BlindsModel.DatabaseSettingsSearchSectionExpanded));

        // Search includes notes
        XCheckboxView chk = Theme.Checkbox("Include Notes when Searching", BlindsModel.PlayerDatabase, nameof(PlayerDatabase.SearchIncludesNotes));
        chk.Margins = chk.Margins.WithTopSetTo(12);
        chk.Margins = chk.Margins.WithBottomSetTo(24);
        expandableContentView.Add(chk);

        _pageLayout.Add(_searchExpandableView);
    }

    void AddPlayerFlagsSection() {
        _flagsExpandableView = NewExpandablePanelView("Player Flags", out XTableLayoutView expandableContentView);
        _flagsExpandableView.BindToSource("Expanded", BlindsModel, nameof(BlindsModel.DatabaseSettingsFlagsSectionExpanded));

        // The three flags are fixed, and the loops here and in UpdatePlayerCounts and
        // OnClearClicked all hard-code 1 to 3.
        _playerFlagCounts = new int[3];
        _flagPlayerFlagCountViews = new XTextView[3];
        _clearFlagButtons = new XCustomButton[3];

        XTableLayoutView flagOptionsLayout = new XTableLayoutView();

        int row = 0;
        // Row 0 holds only the column headings for the count and clear columns. The flag rows fill
        // rows 1 to 3.
        flagOptionsLayout.SetCellView(row, 2, Theme2.CenterText("Players\nwith flag"));
        flagOptionsLayout.SetCellView(row, 3, Theme2.CenterText("Clear Flag\nfrom players"));
        row++;
        for (int flagNum = 1; flagNum <= 3; flagNum++) {
            AddFlagRow(row++, flagNum);
        }
        expandableContentView.Add(flagOptionsLayout);
        expandableContentView.Add(Theme2.EndOfPageBorder(12));
        
        _pageLayout.Add(_flagsExpandableView);

        void AddFlagRow(int row, int flagNum) {
            int flagIndex = flagNum - 1;

            XTextView flagNumView = new XTextView($"Flag {flagNum}:");
            flagNumView.Margins = new XThickness(6, 3, 12, 3);
            flagNumView.TextAlign = XContentAlignment.MiddleLeft;

            XImageView flagImageView = new XImageView();
            flagImageView.MarginsAll = 3;
            flagImageView.ForeColor = Color.Black;
            flagImageView.BackColor = PlayerFilterModel.FlagColors[flagIndex];
            flagImageView.BorderColor = Color.DarkGray;
            flagImageView.BordersAll = 1;
            flagImageView.SizeImageToFontHeight = true;
            flagImageView.FontSize *= 1.5f;
            // Keeps the flag swatch at least two and a half character heights wide.
            flagImageView.MinimumContentWidth = (flagImageView.Font.CharHeight * 5) / 2;
            flagImageView["FlagNum"] = flagNum;

            XTextView flagPlayerCountView = new XTextView("XXX Players");
            // The minimum width is measured from the widest placeholder text, so the column does
            // not resize as counts change.
            flagPlayerCountView.MinimumContentWidth = XPlatform.MeasureText(Font, " XXX Players ").Width;
            flagPlayerCountView.Margins = new XThickness(12, 3);
            flagPlayerCountView.TextAlign = XContentAlignment.MiddleCenter;
            _flagPlayerFlagCountViews[flagIndex] = flagPlayerCountView;

            XCustomButton clearButton = new XCustomButton("Clear");
            clearButton.Padding = new XThickness(12, 3);
            // The lambda captures this call's flagNum, so each button clears only its own flag.
            clearButton.Click += async (s, e) => { await OnClearClicked(flagNum); };
            _clearFlagButtons[flagIndex] = clearButton;

            flagOptionsLayout.SetCellView(row, 0, flagNumView);
            flagOptionsLayout.SetCellView(row, 1, flagImageView);
            flagOptionsLayout.SetCellView(row, 2, flagPlayerCountView);
            flagOptionsLayout.SetCellView(row, 3, clearButton, XContentAlignment.MiddleCenter);
        }
    }
    /// <summary>
    /// Resets each counter, shows "? Players" and disables the clear buttons. It then counts on a
    /// background task and writes the labels. For example, a player whose flags contain 1 and 3
    /// adds one to index 0 and one to index 2.
    /// </summary>
    async Task UpdatePlayerCounts() {
        for (int i = 0; i < 3; i++) {
            _playerFlagCounts[i] = 0;
            _flagPlayerFlagCountViews[i].Text = "? Players";
            _clearFlagButtons[i].Enabled = false;
        }
        // The counting loop runs off the UI thread and only writes the shared counts array. Labels
        // and buttons are updated after the await.
        await Task.Run(() => {
            foreach (Player player in BlindsModel.PlayerDatabase.Players) {
                for (int flagNum = 1 ; flagNum <= 3 ; flagNum++) {
                    if (player.Flags.Contains(flagNum)) {
                        _playerFlagCounts[flagNum - 1]++;
                    }
                }
            }
        });
        for (int i = 0; i < 3; i++) {
            int count = _playerFlagCounts[i];
            // A count of 1 gets the singular "1 Player". Zero and every other count use the
            // plural.
            if (count == 1) {
                _flagPlayerFlagCountViews[i].Text = "1 Player";
            }
            else {
                _flagPlayerFlagCountViews[i].Text = $"{count} Players";
            }
            // A flag with no players keeps its clear button disabled.
            _clearFlagButtons[i].Enabled = count > 0;
        }
    }
    async

    Task

    OnClearClicked(int flagNum) {
        // The count is the one shown by the last UpdatePlayerCounts, used only in the confirmation
        // text. Answering No returns with no changes.
        int count = _playerFlagCounts[flagNum - 1];
        if (!await XMessageBox.ShowMessageAsync($"Clear Flag {flagNum} from {(count == 1 ? "1 player?" : $"{count} players?")}", $"Clear Flag {flagNum}", XMessageBoxButtons.YesNo)) {
            return;
        }
        // Every clear button stays disabled during the removal. UpdatePlayerCounts enables them
        // again by count.
        for (int i = 0; i < 3; i++) {
            _clearFlagButtons[i].Enabled = false;
        }
        foreach (Player player in BlindsModel.PlayerDatabase.Players) {
            if (player.Flags.Contains(flagNum)) {
                // Only players that carry the flag are touched, and each removal is bracketed by
                // IsEditing true then false.
                player.IsEditing = true;
                player.Flags.Remove(flagNum);
                player.IsEditing = false;
            }
        }
        // Recounts so the labels and button states reflect the removal.
        await UpdatePlayerCounts();
    }
}
