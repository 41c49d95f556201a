/*
 * Shows the tournament server page, bound to the TourneyServerModel held by the pages view model.
 * The constructor builds only a scrolling linear layout with a loading message, and it keeps the
 * title in step with IsRunning. The sections are added on first appearance, after which the
 * loading message is removed. Each section is an expandable panel whose Expanded state is two-way
 * bound to a model property. The copy buttons and the remote control panel are enabled only while
 * the server is running. OnAppearing asks the model for a fresh status each time the page is
 * shown.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Models.TourneyServer;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public partial class TourneyServerPage : XPageBaseView
    {
        private readonly TourneyServerModel _serverModel;
        private readonly XLinearLayoutView _pageLayout;

        public TourneyServerPage(XPageViewType pageViewType, XPagesViewModel vm)
            : base(pageViewType, vm)
        {
            // The page is built only when the web server feature is enabled; otherwise the
            // constructor returns right after the assert.
            if (!XLog.Assert(AppConfig.EnableWebServerFeature))
            {
                return;
            }

            _serverModel = vm.TourneyServerModel;

            BindAndRunNow(_serverModel, "IsRunning", () =>
            {
                // The title is rebuilt from its base text on every IsRunning change, so the " -
                // Running" suffix is added at most once and is removed when the server stops.
                Title = "Tournament Server";

                if (_serverModel.IsRunning)
                {
                    Title += " - Running";
                }
            });

            _pageLayout = new XLinearLayoutView()
            {
                VerticalScrolling = true,
            };
            
            AddLoadingMessage(_pageLayout);

            ContentView = _pageLayout;
        }

        /// <summary>
        /// Sections are appended to the page layout in call order, so the order of these calls is
        /// the order of the sections on screen; the loading message is removed only after all of
        /// them have been added.
        /// </summary>
        protected override void OnFirstAppearanceBackgroundThread()
        {
            AddSection(_pageLayout, AddTourneyServerSection);
            AddSection(_pageLayout, AddPlayerWebPageSection);
            AddSection(_pageLayout, AddRemoteControlSection);
            RemoveLoadingMessage(_pageLayout);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            _serverModel.RefreshStatusNow();
        }

        /// <summary>
        /// Creates an expandable panel, ties its Expanded flag to the named model property and
        /// appends it to the page layout. The inner table is returned through panel so the caller
        /// can fill it.
        /// </summary>
        private XExpandablePanelView AddExpandableSection(string title, string expandedPropertyName, out XTableLayoutView panel)
        {
            var expandableView = NewExpandablePanelView(title, out panel);
            expandableView.BindToSource(nameof(XExpandablePanelView.Expanded), _serverModel, expandedPropertyName);

            _pageLayout.Add(expandableView);

            panel.Padding = new XThickness(0, 9);

            return expandableView;
        }

        private void AddTourneyServerSection()
        {
            // The expanded state of this section is stored in the model's ServerSectionExpanded
            // property.
            var expandableView = AddExpandableSection("Server", nameof(_serverModel.ServerSectionExpanded), out var panel);

            // The checkbox both turns the server on and off through EnableTourneyServer and is
            // greyed out whenever CanEnableTourneyServer is false.
            var checkbox = Theme2.CheckboxHeading("Enable Tournament Server");
            checkbox.BindToSource("Checked", _serverModel, nameof(_serverModel.EnableTourneyServer));
            checkbox.BindToSource("Enabled", _serverModel, nameof(_serverModel.CanEnableTourneyServer));

            var txtServerStatus = Theme2.Text();
            txtServerStatus.BindToSource("Text", _serverModel, nameof(_serverModel.ServerStatusString));

            // Bind only subscribes to changes, so the explicit call that follows sets the summary
            // and the status colour once from the current model state.
            Bind(_serverModel, nameof(_serverModel.ErrorStatusString), updateExpandableStatus);
            Bind(_serverModel, nameof(_serverModel.ServerStatusString), updateExpandableStatus);
            updateExpandableStatus();

            void updateExpandableStatus()
            {
                // The collapsed summary shows the error text when HasError is true and the normal
                // status text otherwise.
                expandableView.SummaryText = _serverModel.HasError
                    ? _serverModel.ErrorStatusString
                    : _serverModel.ServerStatusString;

                // A status containing "not available" is drawn in the error colour; any other
                // status uses the normal text colour.
                txtServerStatus.ForeColor = _serverModel.ServerStatusString.Contains("not available")
                    ? Theme.ErrorTextColor
                    : Theme.NormalTextColor;
            }

            var txtErrorTitle = Theme2.Text("ERROR:");
            txtErrorTitle.ForeColor = Theme.ErrorTextColor;
            // The ERROR label and its message row are shown only while the model reports an error.
            txtErrorTitle.BindToSource("Visible", _serverModel, nameof(_serverModel.HasError));

            var txtErrorStatus = Theme2.Text();
            txtErrorStatus.ForeColor = Theme.ErrorTextColor;
            txtErrorStatus.BindToSource("Text", _serverModel, nameof(_serverModel.ErrorStatusString));
            txtErrorStatus.BindToSource("Visible", _serverModel, nameof(_serverModel.HasError));

            var txtServerAddress = Theme2.Text();
            txtServerAddress.Font = XFont.NewGenericMonospaceFont();
            txtServerAddress.BoldFont = true;
            txtServerAddress.WordWrap = true;
            txtServerAddress.BindToSource("Text", _serverModel, nameof(_serverModel.ServerAddressString));

            var imgQRCode = new XImageView();
            // The inline QR code is a square ten character heights wide; with a 16-pixel character
            // height that gives 160 by 160.
            var imgSizeAndMargins = Font.CharHeight * 10;
            imgQRCode.OverrideImageSize = new Size(imgSizeAndMargins, imgSizeAndMargins);
            imgQRCode.Margins = new XThickness(9, 0, 0, 0);
            imgQRCode.BordersAll = 1;

            imgQRCode.Click += (s, e) => ShowLargeQRCode();

            // The image is set now and again each time the model produces a new QR code image.
            BindAndRunNow(_serverModel, nameof(_serverModel.ServerAddressQRCodeImage), () =>
            {
                imgQRCode.Image = _serverModel.ServerAddressQRCodeImage;
            });

            var copyButtons = new XTableLayoutView
            {
                FillParent = false,
            };

            copyButtons.Add(NewButton("Copy Address", _serverModel.OnCopyAddress));
            copyButtons.Add(NewButton("Copy QR Code", _serverModel.OnCopyQRCode));

            copyButtons.SetAllRowHeights(-1.0f);

            var mainLayout = new XTableLayoutView
            {
                WidthFillParent = true,
            };

            mainLayout.SetColumnWidths(new float[] { -1.0f, -2.0f });

            var lastRowButtons = new XTableLayoutView();
            lastRowButtons.SetCellView(0, 0, imgQRCode);
            lastRowButtons.SetCellView(0, 1, copyButtons);
            lastRowButtons.SetAllColumnWidths(-1.0f);
            lastRowButtons.SetCellAlignment(copyButtons, XContentAlignment.TopRight);

            // The row counter is shared by the add and addRow local functions and goes up once per
            // row, giving rows 0 to 3 for status, error, address and QR code.
            var row = 0;
            add("Server Status:", txtServerStatus);
            addRow(txtErrorTitle, txtErrorStatus);
            add("Server Address:", txtServerAddress);
            // The QR row's title names the platform's tap or click verb and tells the user to use
            // it to enlarge the code; the click handler on the image does the enlarging.
            add("QR Code for\nServer Address:\n\n(" + XLang.TAP_CLICK + " to enlarge)", lastRowButtons);

            panel.Add(checkbox);
            panel.Add(mainLayout);

            // Adds a row whose title is a plain text view aligned to the top right.
            void add(string title, XView cellView)
            {
                var titleView = Theme2.Text(title);
                titleView.TextAlign = XContentAlignment.TopRight;
                addRow(titleView, cellView);
            }

            void addRow(XTextView titleView, XView cellView)
            {
                // The title goes in column 0 aligned top-right and the content in column 1 aligned
                // middle-left, so titles line up against their values.
                mainLayout.SetCellView(row, 0, titleView);
                mainLayout.SetCellView(row, 1, cellView);
                mainLayout.SetCellAlignment(row, 0, XContentAlignment.TopRight);
                mainLayout.SetCellAlignment(row, 1, XContentAlignment.MiddleLeft);
                row++;
            }
        }
        /// <summary>
        /// Builds a compact button with 90 percent font size whose Enabled state follows IsRunning,
        /// so the copy buttons work only while the server runs; topMargin defaults to 0.
        /// </summary>
        private XCustomButton NewButton(string title, Action action, int topMargin = 0)
        {
            var button = new XCustomButton(title, action);
            button.FontSize *= 0.9f;
            button.Padding = new XThickness(6, 6);
            button.Margins = new XThickness(6, topMargin, 0, 3);
            button.BindToSource("Enabled", _serverModel, nameof(_serverModel.IsRunning));
            return button;
        }

        private void ShowLargeQRCode()
        {
            // Nothing is shown when the model has no QR code image yet.
            if (_serverModel.ServerAddressQRCodeImage == null)
            {
                return;
            }

            var imageView = new XImageView(_serverModel.ServerAddressQRCodeImage);
            // The enlarged code is thirty character heights square, three times the inline size,
            // and the dialog caption shows the server address as text.
            var imgSize = Font.CharHeight * 30;
            imageView.OverrideImageSize = new Size(imgSize, imgSize);

            var dialog = new XDialogBox
            {
                Caption = _serverModel.ServerAddressString,
                DialogView = imageView
            };

            dialog.Show();
        }

        private void AddRemoteControlSection()
        {
            // The expanded state of this section is stored in the model's
            // RemoteControlSectionExpanded property.
            AddExpandableSection("Remote Control", nameof(_serverModel.RemoteControlSectionExpanded), out var panel);

            Bind(_serverModel, nameof(_serverModel.IsRunning), updateEnabledState);
            // Called once now because Bind only reacts to later IsRunning changes.
            updateEnabledState();

            void updateEnabledState()
            {
                bool enabled = _serverModel.IsRunning;

                // Enabling or disabling the panel covers everything placed in it, so the remote
                // control section is usable only while the server runs.
                panel.Enabled = enabled;
            }
        }
    }
}
