using System;
using System.Linq;
using BrameVan.BlindsAreUp.Models.TourneyServer;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Views;
using XLib.Views.Messaging;
using BrameVan.BlindsAreUp.Controls;
using Drawing = XLib.Drawing;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
	public partial class TourneyServerPage : XPageBaseView
	{
		public TourneyServerPage(XPagesViewModel controlsViewModel)
			: base("TourneyServerPage", controlsViewModel)
		{
			// If the web server feature is off, the constructor returns early and leaves
			// _serverModel and the layout unset.
			if (!XLog.Assert(AppConfig.EnableWebServerFeature))
				return;

			_serverModel = controlsViewModel.TourneyServerModel;
			// Passing true runs the delegate right away, so the title is set before IsRunning
			// first changes.
			Bind(_serverModel, nameof(_serverModel.IsRunning), delegate
			{
				Title = "Tournament Server";
				if (_serverModel.IsRunning) Title += " - Running";
			}, true);

			_pageLayout = new XLinearLayoutView();
			_pageLayout.VerticalScrolling = true;
			AddLoadingMessage(_pageLayout);
			ContentView = _pageLayout;
		}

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
		/// Creates a collapsible section whose expanded state is stored in the named property on
		/// the server model, so it is kept between visits.
		/// </summary>
		private XExpandablePanelView AddExpandableSection(string caption, string expandedPropertyName, out XTableLayoutView sectionTable, AppSubscriptionLevel? requiredSubscriptionLevel = null)
		{
			var expandableView = NewExpandablePanelView(caption, out sectionTable, requiredSubscriptionLevel);
			expandableView.BindToSource(nameof(expandableView.Expanded), _serverModel, expandedPropertyName);
			_pageLayout.Add(expandableView);
			sectionTable.Padding = new Drawing.XThickness(0, 9);
			return expandableView;
		}

		private void AddTourneyServerSection()
		{
			XTableLayoutView sectionTable;
			var expandableView = AddExpandableSection("Server", "ServerSectionExpanded", out sectionTable, null);

			var chkEnableTourneyServer = Theme2.CheckboxHeading("Enable Tournament Server");
			chkEnableTourneyServer.BindToSource(nameof(chkEnableTourneyServer.Checked), _serverModel, nameof(_serverModel.EnableTourneyServer));
			chkEnableTourneyServer.BindToSource(nameof(chkEnableTourneyServer.Enabled), _serverModel, nameof(_serverModel.CanEnableTourneyServer));

			var txtServerStatus = Theme2.Text(null);
			txtServerStatus.BindToSource(nameof(txtServerStatus.Text), _serverModel, nameof(_serverModel.ServerStatusString));

			// The summary shows the error when there is one and the status otherwise. The status
			// text turns red when it contains "not available".
			Action update = delegate
			{
				expandableView.SummaryText = _serverModel.HasError ? _serverModel.ErrorStatusString : _serverModel.ServerStatusString;
				txtServerStatus.ForeColor = _serverModel.ServerStatusString.Contains("not available") ? Theme.ErrorTextColor : Theme.NormalTextColor;
			};
			Bind(_serverModel, nameof(_serverModel.ErrorStatusString), update, false);
			Bind(_serverModel, nameof(_serverModel.ServerStatusString), update, false);
			// Called once so the summary and colour are right before either property changes.
			update();

			var txtError1 = Theme2.Text("ERROR:");
			txtError1.ForeColor = Theme.ErrorTextColor;
			txtError1.BindToSource(nameof(txtError1.Visible), _serverModel, nameof(_serverModel.HasError));

			var txtError2 = Theme2.Text(null);
			txtError2.ForeColor = Theme.ErrorTextColor;
			txtError2.BindToSource(nameof(txtError2.Text), _serverModel, nameof(_serverModel.ErrorStatusString));
			txtError2.BindToSource(nameof(txtError2.Visible), _serverModel, nameof(_serverModel.HasError));

			var txtServerAddress = Theme2.Text(null);
			txtServerAddress.Font = Drawing.XFont.NewGenericMonospaceFont();
			txtServerAddress.BoldFont = true;
			txtServerAddress.WordWrap = true;
			txtServerAddress.BindToSource(nameof(txtServerAddress.Text), _serverModel, nameof(_serverModel.ServerAddressString));

			var imgQRCode = new XImageView();
			// The thumbnail is ten text lines square and the enlarged one thirty, so both scale
			// with the font.
			var qrCodeSize = Font.CharHeight * 10;
			imgQRCode.OverrideImageSize = new System.Drawing.Size(qrCodeSize, qrCodeSize);
			imgQRCode.Margins = new Drawing.XThickness(9, 0, 0, 0);
			imgQRCode.BordersAll = 1;
			imgQRCode.Click += (s, e) => ShowLargeQRCode();
			Action updateQRCode = delegate
			{
				imgQRCode.Image = _serverModel.ServerAddressQRCodeImage;
			};
			Bind(_serverModel, nameof(_serverModel.ServerAddressQRCodeImage), updateQRCode, true);

			var qrCodeButtons = new XTableLayoutView();
			qrCodeButtons.FillParent = false;
			// These buttons are enabled only while the server is running, bound in NewButton.
			qrCodeButtons.Add(NewButton("Copy Address", _serverModel.OnCopyAddress));
			qrCodeButtons.Add(NewButton("Copy QR Code", _serverModel.OnCopyQRCode));
			qrCodeButtons.SetAllRowHeights(-1);

			var mainLayout = new XTableLayoutView();
			mainLayout.WidthFillParent = true;
			mainLayout.SetColumnWidths(-1, -2);
			var qrCodeLayout = new XTableLayoutView();
			qrCodeLayout.SetCellView(0, 0, imgQRCode);
			qrCodeLayout.SetCellView(0, 1, qrCodeButtons);
			qrCodeLayout.SetAllColumnWidths(-1);
			qrCodeLayout.SetCellAlignment(qrCodeButtons, XContentAlignment.TopRight);
			// A running row counter, advanced by the local helpers below, so rows are added in the
			// order of these calls.
			var row = 0;
			AddLeftRightLabel("Server Status:", txtServerStatus);
			// The error row's views are bound to HasError, so the row is hidden when there is no
			// error.
			AddLeftRightViews(txtError1, txtError2);
			AddLeftRightLabel("Server Address:", txtServerAddress);
			AddLeftRightLabel("QR Code for\nServer Address:\n\n(" + XLang.TAP_CLICK + " to enlarge)", qrCodeLayout);

			sectionTable.Add(chkEnableTourneyServer);
			sectionTable.Add(mainLayout);

			void AddLeftRightLabel(string leftLabel, XView rightView)
			{
				var label = Theme2.Text(leftLabel);
				label.TextAlign = XContentAlignment.TopRight;
				AddLeftRightViews(label, rightView);
			}

			void AddLeftRightViews(XTextView leftView, XView rightView)
			{
				mainLayout.SetCellView(row, 0, leftView);
				mainLayout.SetCellView(row, 1, rightView);
				mainLayout.SetCellAlignment(row, 0, XContentAlignment.TopRight);
				mainLayout.SetCellAlignment(row, 1, XContentAlignment.MiddleLeft);
				row++;
			}
		}

		private XCustomButton NewButton(string text, Action action, int topMargin = 0)
		{
			var btn = new XCustomButton(text, action);
			btn.FontSize *= 0.9f;
			btn.Padding = new Drawing.XThickness(6, 6);
			btn.Margins = new Drawing.XThickness(6, topMargin, 0, 3);
			btn.BindToSource(nameof(btn.Enabled), _serverModel, nameof(_serverModel.IsRunning));
			return btn;
		}

		private void ShowLargeQRCode()
		{
			// Nothing to enlarge until the model has built a QR image.
			if (_serverModel.ServerAddressQRCodeImage == null)
				return;
			var img = new XImageView(_serverModel.ServerAddressQRCodeImage);
			var qrCodeSize = Font.CharHeight * 30;
			img.OverrideImageSize = new System.Drawing.Size(qrCodeSize, qrCodeSize);
			// The caption shows the address so it can be read alongside the code.
			var dialog = new XDialogBox() { Caption = _serverModel.ServerAddressString };
			dialog.DialogView = img;
			dialog.Show();
		}

		private void AddPlayerWebPageSection()
		{
			XTableLayoutView sectionTable;
			var expandableView = AddExpandableSection("Players", "PlayersSectionExpanded", out sectionTable, null);

			var chkEnableServerWebPage = Theme2.CheckboxHeading("Enable Tournament Status web page", _serverModel, nameof(_serverModel.EnablePlayerWebPage));
			chkEnableServerWebPage.BindToSource(nameof(chkEnableServerWebPage.Enabled), _serverModel, nameof(_serverModel.IsRunning));

			var btnViewInBrowser = new XCustomButton("View in Browser", _serverModel.OnViewInBrowser);
			btnViewInBrowser.BindToSource(nameof(btnViewInBrowser.Enabled), _serverModel, nameof(_serverModel.EnableViewInBrowser));
			btnViewInBrowser.FontSize *= 0.9f;
			btnViewInBrowser.Margins = btnViewInBrowser.Margins.WithLeftSetTo(18);

			sectionTable.Add(chkEnableServerWebPage);
			sectionTable.Add(btnViewInBrowser);
		}

		private void AddRemoteControlSection()
		{
			XTableLayoutView panel;
			AddExpandableSection("Remote Control", "RemoteControlSectionExpanded", out panel, null);

			Action update = delegate
			{
				var isEnabled = _serverModel.IsRunning;
				// The whole Remote Control section can be used only while the server is running.
				panel.Enabled = isEnabled;
			};
			Bind(_serverModel, nameof(_serverModel.IsRunning), update, false);
			update();
		}
	}
}
