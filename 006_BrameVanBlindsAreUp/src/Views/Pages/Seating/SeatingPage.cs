/*
 * Builds the seating page: a configuration section for the seating options above the live
 * PlayersTablesView of tables and seats. The page follows BlindsModel.PlayerTrackingMode: it shows
 * a warning unless the mode is PlayerDatabase and swaps the image on its Tracking Mode button.
 * Both sections are built on the UI thread the first time the page appears. Private properties set
 * through Set carry state to the views bound to them.
 */
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Features.Seating.Views.Page;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Seating
{
  public class SeatingPage : XPageBaseView
  {
    private readonly SeatingModel Seating;
    private readonly XTableLayoutView _pageLayout;


    /// <summary>
    /// These write-only properties are stored through Set so that the views bound to them, the
    /// warning text and the button image, pick up new values.
    /// </summary>
    private bool ShowTrackingModeWarning
    {
      set { Set(value); }
    }

    private XBitmap TrackingModeButtonImage
    {
      set { Set(value); }
    }



    public SeatingPage(XPageViewType type, XPagesViewModel pages)
        : base(type, pages)
    {
      Title = "Seating";
      Seating = pages.BlindsModel.Seating;

      // Sets the warning flag before any view exists. BindAndRunNow below then runs
      // OnTrackingModeChanged once straight away and again on every mode change.
      UpdateShowTrackingModeWarning();

      _pageLayout = new XTableLayoutView();
      ContentView = _pageLayout;

      BindAndRunNow(BlindsModel, nameof(BlindsModel.PlayerTrackingMode), OnTrackingModeChanged);

      return;
    }



    public override void OnAppearing()
    {
      base.OnAppearing();
    }


    /// <summary>
    /// Each section is built on the UI thread while this background thread waits. Each goes into a
    /// fixed row of _pageLayout: 0 for configuration and 1 for the list.
    /// </summary>
    protected override void OnFirstAppearanceBackgroundThread()
    {
      base.OnFirstAppearanceBackgroundThread();

      // Do stuff on UI thread while blocking background thread:
      RunOnUIThreadAndWait(() =>
      {
        AddSection_ConfigureSeating();
      });

      RunOnUIThreadAndWait(() =>
      {
        AddSection_SeatingList();
      });
    }



    protected override void InitButtonBarButtons()
    {
      // The image given here is the PlayerDatabase one; the binding below lets
      // UpdateTrackingModeButtonImage change it.
      var b = ButtonBar.AddImageButton("Tracking\nMode", "Images.PlayersInTourney.png", ControlsViewModel.ShowPlayerTrackingModeDialogAsync);

      // Make the "Tracking Mode" button font a little smaller so it's not so tall:
      b.MaxFontSize *= 0.8f;

      b.Padding = b.Padding.WithLeftSetTo(3).WithRightSetTo(0);

      b.Visible = true;
      b.GoneWhenNotVisible = true;
      b.BindOneWayToSource("Image", this, nameof(TrackingModeButtonImage));

      ButtonBar.SetButtonWidth(b, -1);

      ButtonBar.AddEmptySpace();
    }


    private void AddSection_ConfigureSeating()
    {
      var colButtons = new XTableLayoutView();

      colButtons.Add(Theme2.Heading("Configure"));

      var txtWarning = new XTextView("Enable Seating by setting Player Tracking mode to use Player Database");
      txtWarning.MarginsAll = 12;
      txtWarning.PaddingAll = 12;
      txtWarning.BordersAll = 1;
      txtWarning.BackColor = XColors.LightYellow;
      txtWarning.TextAlign = XContentAlignment.MiddleCenter;

      txtWarning.BindVisibleTo(this, nameof(ShowTrackingModeWarning));

      var colOptions = new XTableLayoutView();

      {
        // Seating can only be switched on when Seating.CanEnableSeating allows it, and the count
        // and name controls below only work while Seating.SeatingEnabled is true.
        var chkEnableSeating = Theme2.Checkbox("Enable seating", Seating, nameof(Seating.SeatingOptionOn));

        chkEnableSeating.BindEnabledTo(Seating, nameof(Seating.CanEnableSeating));

        // Table count is kept to 1 to 20 and seats per table to 2 to 12, in steps of 1.
        var numTableCount = Theme2.NumericUpDownInt(1, 20, 1, Seating, nameof(Seating.InitialTableCount));
        numTableCount.BindEnabledTo(Seating, nameof(Seating.SeatingEnabled));

        var numSeatsPerTable = Theme2.NumericUpDownInt(2, 12, 1, Seating, nameof(Seating.SeatsPerTable));
        numSeatsPerTable.BindEnabledTo(Seating, nameof(Seating.SeatingEnabled));

        // The order of the two radio buttons gives their index, which XEnumIntConverter maps to a
        // TableNameFormat value, so reordering them changes which format each one selects.
        var rgMain = new XLinearLayoutView(XOrientation.Horizontal);
        rgMain.Add(Theme2.RadioButton("Numbers"));
        rgMain.Add(Theme2.RadioButton("Letters"));
        rgMain.BindEnabledTo(Seating, nameof(Seating.SeatingEnabled));

        var radioGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(TableNameFormat)));
        radioGroup.AddRadioButtonsFrom(rgMain);

        radioGroup.BindToSource(nameof(radioGroup.CheckedIndexEnum), Seating, nameof(Seating.TableNameFormat));

        var options = new XTableLayoutView();
        options.SetCellView(0, 0, Theme.Label("Initial table count:"));
        options.SetCellView(0, 1, numTableCount);

        options.SetCellView(1, 0, Theme.Label("Seats per table:"));
        options.SetCellView(1, 1, numSeatsPerTable);

        options.SetCellView(2, 0, Theme.Label("Table names:"));
        options.SetCellView(2, 1, rgMain);

        options.DefaultCellAlignment = XContentAlignment.MiddleLeft;
        options.Margins = options.Margins.WithLeftSetTo(18);

        colButtons.Add(txtWarning);
        colButtons.Add(chkEnableSeating);
        colButtons.Add(options);
      }



      colButtons.Add(Theme2.DarkDivider());

      _pageLayout.SetCellView(0, 0, colButtons);
      _pageLayout.SetRowHeight(0, -1);
    }


    /// <summary>
    /// The list view is created only here, so its table syncing starts with the page's first
    /// appearance.
    /// </summary>
    private void AddSection_SeatingList()
    {
      // Body:
      var waitingPlayers = new PlayersTablesView(BlindsModel.Seating);
      waitingPlayers.WidthFillParent = true;

      _pageLayout.SetCellView(1, 0, waitingPlayers);
      _pageLayout.SetRowHeight(1, -2);
    }



    private void OnTrackingModeChanged()
    {
      UpdateShowTrackingModeWarning();
      UpdateTrackingModeButtonImage();
    }


    private void UpdateShowTrackingModeWarning()
    {
      // Any mode other than PlayerDatabase shows the warning.
      ShowTrackingModeWarning = !(BlindsModel.PlayerTrackingMode == PlayerTrackingMode.PlayerDatabase);
    }


    private void UpdateTrackingModeButtonImage()
    {
      // Other modes are logged as errors and leave the current image in place.
      if (BlindsModel.PlayerTrackingMode == PlayerTrackingMode.PlayerDatabase)
      {
        TrackingModeButtonImage = XBitmap.FromResource(GetType().Assembly, "Images.PlayersInTourney.png");
      }
      else if (BlindsModel.PlayerTrackingMode == PlayerTrackingMode.NumbersOnly)
      {
        TrackingModeButtonImage = XBitmap.FromResource(GetType().Assembly, "Images.PlayerNumbers.png");
      }
      else
      {
        XLog.Error($"Unsupported {nameof(PlayerTrackingMode)}: '{BlindsModel.PlayerTrackingMode}'");
      }
    }
  } // end class
}
