/*
 * A page for running and watching a tournament server held in the TourneyServerModel from the view
 * model. The constructor binds the title to the running state and shows a loading message. The
 * three expandable sections (server, players web page, remote control) are built on first
 * appearance on a background thread, and the loading message is removed afterwards. Most controls
 * bind straight to model properties: enabled states follow IsRunning or related flags, and status
 * and error text follow the model's strings. Each section's expanded state is also stored in the
 * model.
 */
#region Using Directives

using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models.Server;

#endregion

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
  public partial class TourneyServerPage : XPageBaseView
  {
    #region Constructors

    public TourneyServerPage(XPagesViewModel controlsViewModel) : base(nameof(TourneyServerPage), controlsViewModel)
    {
      // If the web server feature is off, the constructor returns after the assert and builds no
      // content.
      if (!XLog.Assert(App.EnableWebServerFeature))
        return;
      _serverModel = controlsViewModel.TourneyServerModel;
      Bind(_serverModel, nameof(TourneyServerModel.IsRunning), () =>
                                                               {
                                                                 Title = "Tournament Server";
                                                                 if (_serverModel.IsRunning)
                                                                   Title += " - Running";
                                                               }, true);
      _pageLayout = new XLinearLayoutView
                    {
                      VerticalScrolling = true
                    };
      AddLoadingMessage(_pageLayout);
      ContentView = _pageLayout;
    }

    #endregion

    #region Type: XCustomView Overrides

    protected override void OnFirstAppearanceBackgroundThread()
    {
      // AddExpandableSection appends each panel to the layout as it is built, so sections appear
      // in this call order. The loading message is only removed after all three exist.
      AddSection(_pageLayout, AddTourneyServerSection);
      AddSection(_pageLayout, AddPlayerWebPageSection);
      AddSection(_pageLayout, AddRemoteControlSection);
      RemoveLoadingMessage(_pageLayout);
    }

    #endregion

    #region Type: XView Overrides

    public override void OnAppearing()
    {
      base.OnAppearing();
      // Asks the model to refresh the server status each time the page appears, not only the first
      // time.
      _serverModel.RefreshStatusNow();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates a panel whose Expanded state is bound to the named model property and appends it to
    /// the page layout. It returns the panel, and the inner table for the caller's controls through
    /// the out parameter. The optional subscription level passes through to NewExpandablePanelView.
    /// </summary>
    private XExpandablePanelView AddExpandableSection(string caption, string expandedPropertyName, out XTableLayoutView sectionTable, AppSubscriptionLevel? requiredSubscriptionLevel = null)
    {
      XExpandablePanelView panel = NewExpandablePanelView(caption, out sectionTable, requiredSubscriptionLevel);
      panel.BindToSource(nameof(XExpandablePanelView.Expanded), _serverModel, expandedPropertyName);
      _pageLayout.Add(panel);

      sectionTable.Padding = new XThickness(0, 9);

      return panel;
    }

    private void AddTourneyServerSection()
    {
      XExpandablePanelView panel = AddExpandableSection("Server", nameof(TourneyServerModel.ServerSectionExpanded), out XTableLayoutView table);

      XCheckboxView chkEnableTourneyServer = Theme2.CheckboxHeading("Enable Tournament Server");
      chkEnableTourneyServer.BindToSource(nameof(XCheckboxView.Checked), _serverModel, nameof(TourneyServerModel.EnableTourneyServer));
      chkEnableTourneyServer.BindToSource(nameof(Enabled), _serverModel, nameof(TourneyServerModel.CanEnableTourneyServer));

      XTextView txtServerStatus = Theme2.Text();
      txtServerStatus.BindToSource(nameof(XTextView.Text), _serverModel, nameof(TourneyServerModel.ServerStatusString));

      // The panel summary shows the error string while HasError is true, otherwise the status
      // string. The status text turns the error colour when it contains "not available".
      void upatePanelStatus()
      {
        panel.SummaryText = _serverModel.HasError ? _serverModel.ErrorStatusString : _serverModel.ServerStatusString;
        txtServerStatus.ForeColor = _serverModel.ServerStatusString.Contains("not available") ? Theme.ErrorTextColor : Theme.NormalTextColor;
      }
      // Bound to both strings with false, then called once by hand so the summary and colour are
      // right before any change arrives.
      Bind(_serverModel, nameof(TourneyServerModel.ErrorStatusString), upatePanelStatus, false);
      Bind(_serverModel, nameof(TourneyServerModel.ServerStatusString), upatePanelStatus, false);
      upatePanelStatus();

      XTextView labelError = Theme2.Text("ERROR:");
      labelError.ForeColor = Theme.ErrorTextColor;
      labelError.BindToSource(nameof(XTextView.Visible), _serverModel, nameof(TourneyServerModel.HasError));

      XTextView txtServerError = Theme2.Text();
      txtServerError.ForeColor = Theme.ErrorTextColor;
      txtServerError.BindToSource(nameof(XTextView.Text), _serverModel, nameof(TourneyServerModel.ErrorStatusString));
      txtServerError.BindToSource(nameof(XTextView.Visible), _serverModel, nameof(TourneyServerModel.HasError));

      XTextView txtServerAddress = Theme2.Text();
      txtServerAddress.Font = XFont.NewGenericMonospaceFont();
      txtServerAddress.BoldFont = true;
      txtServerAddress.WordWrap = true;
      txtServerAddress.BindToSource(nameof(XTextView.Text), _serverModel, nameof(TourneyServerModel.ServerAddressString));

      XImageView imgQRCode = new XImageView();
      // The QR thumbnail is ten character heights square; clicking it opens a three-times-larger
      // copy through ShowLargeQRCode.
      int imgSize = Font.CharHeight * 10;
      imgQRCode.OverrideImageSize = new System.Drawing.Size(imgSize, imgSize);
      imgQRCode.Margins = new XThickness(9, 0, 0, 0);
      imgQRCode.BordersAll = 1;
      imgQRCode.Click += (s, e) => ShowLargeQRCode();
      Bind(_serverModel, nameof(TourneyServerModel.ServerAddressQRCodeImage), () => imgQRCode.Image = _serverModel.ServerAddressQRCodeImage, true);

      XTableLayoutView buttonTable = new XTableLayoutView
                                     {
                                       FillParent = false,
                                     };
      buttonTable.Add(NewButton("Copy Address", _serverModel.OnCopyAddress));
      buttonTable.Add(NewButton("Copy QR Code", _serverModel.OnCopyQRCode));
      buttonTable.SetAllRowHeights(-1);

      XTableLayoutView mainLayout = new XTableLayoutView {WidthFillParent = true};
      mainLayout.SetColumnWidths(-1, -2);
      // row is shared by both local row helpers; each call fills one row of the two-column layout
      // and moves to the next. It must be set to 0 before the first call.
      int row;

      void addControlRow(string leftLabel, XView rightView)
      {
        XTextView leftView = Theme2.Text(leftLabel);
        leftView.TextAlign = XContentAlignment.TopRight;
        addControlRow2(leftView, rightView);
      }

      void addControlRow2(XTextView leftView, XView rightView)
      {
        mainLayout.SetCellView(row, 0, leftView);
        mainLayout.SetCellView(row, 1, rightView);
        mainLayout.SetCellAlignment(row, 0, XContentAlignment.TopRight);
        mainLayout.SetCellAlignment(row, 1, XContentAlignment.MiddleLeft);
        row++;
      }

      XTableLayoutView imageTable = new XTableLayoutView();
      imageTable.SetCellView(0, 0, imgQRCode);
      imageTable.SetCellView(0, 1, buttonTable);
      imageTable.SetAllColumnWidths(-1);
      imageTable.SetCellAlignment(buttonTable, XContentAlignment.TopRight);

      row = 0;
      // This gives four rows in order: status, error (shown only while HasError), address and QR
      // code.
      addControlRow("Server Status:", txtServerStatus);
      addControlRow2(labelError, txtServerError);
      addControlRow("Server Address:", txtServerAddress);
      addControlRow($"QR Code for\nServer Address:\n\n({XLang.TAP_CLICK} to enlarge)", imageTable);

      table.Add(chkEnableTourneyServer);
      table.Add(mainLayout);
    }

    /// <summary>
    /// Buttons made here are enabled only while the server is running and use 90% of the default
    /// font size.
    /// </summary>
    private XCustomButton NewButton(string text, System.Action action, int topMargin = 0)
    {
      XCustomButton button = new XCustomButton(text, action);
      button.FontSize = button.FontSize * 0.9f;
      button.Padding = new XThickness(6, 6);
      button.Margins = new XThickness(6, topMargin, 0, 3);
      button.BindToSource(nameof(Enabled), _serverModel, nameof(TourneyServerModel.IsRunning));
      return button;
    }

    private void ShowLargeQRCode()
    {
      // Does nothing until the model has a QR image. The dialog caption shows the server address
      // the code encodes.
      if (_serverModel.ServerAddressQRCodeImage == null)
        return;
      var imageView = new XImageView(_serverModel.ServerAddressQRCodeImage);
      int imgSize = Font.CharHeight * 30;
      imageView.OverrideImageSize = new System.Drawing.Size(imgSize, imgSize);

      XDialogBox dialog = new XDialogBox {Caption = _serverModel.ServerAddressString};
      dialog.DialogView = imageView;
      dialog.Show();
    }

    private void AddPlayerWebPageSection()
    {
      AddExpandableSection("Players", nameof(TourneyServerModel.PlayersSectionExpanded), out XTableLayoutView table);

      // The web page checkbox can only be changed while the server runs; View in Browser follows
      // the model's own EnableViewInBrowser flag.
      XCheckboxView chkEnablePlayerWebpage = Theme2.CheckboxHeading("Enable Tournament Status web page", _serverModel, nameof(TourneyServerModel.EnablePlayerWebPage));
      chkEnablePlayerWebpage.BindToSource(nameof(Enabled), _serverModel, nameof(TourneyServerModel.IsRunning));

      XCustomButton btnViewInBrowser = new XCustomButton("View in Browser", _serverModel.OnViewInBrowser);
      btnViewInBrowser.BindToSource(nameof(Enabled), _serverModel, nameof(TourneyServerModel.EnableViewInBrowser));
      btnViewInBrowser.FontSize = btnViewInBrowser.FontSize * 0.9f;
      btnViewInBrowser.Margins = btnViewInBrowser.Margins.WithLeftSetTo(18);

      table.Add(chkEnablePlayerWebpage);
      table.Add(btnViewInBrowser);
    }

    private void AddRemoteControlSection()
    {
      // The out value here is the section's table, not the panel. Only its enabled state is
      // managed: update enables it while the server runs, and is bound to IsRunning and called
      // once for the initial state.
      AddExpandableSection("Remote Control", nameof(TourneyServerModel.RemoteControlSectionExpanded), out XTableLayoutView panel);

      void update()
      {
        bool enableFeatures = _serverModel.IsRunning;

        panel.Enabled = enableFeatures;
      }

      Bind(_serverModel, nameof(TourneyServerModel.IsRunning), update, false);

      update();
    }

    #endregion
  }
}
