/*
 * Lets this device act as a remote control by listing discovered tournament servers and connecting
 * to or disconnecting from one of them. The page owns a TourneyWebClient whose IsConnected value
 * is bound into BlindsModel. Changes to its ConnectedServer or its TourneyServers collection call
 * RebuildServersTable, which redraws one row per server on the UI thread. While the page is
 * visible, a 5-second timer repeats the server scan. Appearing marks each known server as
 * "Checking..." and starts a scan one second later, while disappearing stops the timer and cancels
 * scanning. The server list section is created on a background thread at first appearance, after
 * the options section.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.TourneyClient;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Native;
using XLib.Threads;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools;

public partial class RemoteControlPage : XPageBaseView
    {
		public RemoteControlPage(XPagesViewModel controlsViewModel) : base("RemoteControlPage", controlsViewModel)
		{
			Title = "Remote Control";

            // The binding keeps BlindsModel.IsConnectedAsRemoteControl in step with the client's
            // IsConnected for as long as this page exists.
            _tourneyWebClient = new TourneyWebClient();
            _tourneyWebClient.BindToTarget(nameof(TourneyWebClient.IsConnected), BlindsModel, nameof(BlindsModel.IsConnectedAsRemoteControl));

			_pageLayout = new XLinearLayoutView();
			_pageLayout.VerticalScrolling = true;
            // The options come first and the loading message sits below them until
            // OnFirstAppearanceBackgroundThread adds the server section and removes the message.
            AddOptionsSection();
			AddLoadingMessage(_pageLayout);
			ContentView = _pageLayout;

            // Start browsing for new servers regularly
            _timerScanForServers = new Timer();
            // The interval is in milliseconds, so 5000 means a scan every 5 seconds. The timer is
            // only started in OnAppearing, and a System.Timers.Timer without a synchronizing
            // object raises Elapsed on a thread-pool thread.
            _timerScanForServers.Interval = 5000;
            _timerScanForServers.Elapsed += (s, e) =>
            {
                _tourneyWebClient.StartScanForServers();
            };

            // Whenever the connection changes, rebuild the Tournament Server Options table
            Bind(_tourneyWebClient, nameof(TourneyWebClient.ConnectedServer), RebuildServersTable);
        }

		protected override void OnFirstAppearanceBackgroundThread()
		{
            // _serverList is created by AddConnectSection, so server rows can only appear once
            // this has run.
            AddSection(_pageLayout, AddConnectSection);
			RemoveLoadingMessage(_pageLayout);
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			// The first timed scan comes 5 seconds after this, so the delayed scan below fills
			// that gap.
			_timerScanForServers.Start();

			// Re-check each tournament server, and update the list
			foreach(ServerConnection server in _tourneyWebClient.TourneyServers)
			{
				// Every known server is reset so that results from the last visit are not shown as
				// current.
				server.ConnectionStatusString = "Checking...";
				server.ConnectionStatusColor = System.Drawing.Color.Black;
			}
			// The delay is 1000 ms, giving a first scan one second after the page appears.
			XObject.PostToBackgroundThreadDelayed(_tourneyWebClient.StartScanForServers, 1000);
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();
			// Stopping the timer and cancelling the scan ends background discovery while the page
			// is hidden.
			_timerScanForServers.Stop();
			_tourneyWebClient.CancelScanForServers();
		}

        private void AddOptionsSection()
        {
            _pageLayout.Add(Theme2.Heading("Options"));
            _pageLayout.Add(Theme2.Checkbox("Restore this device's settings on disconnect.", false));
        }

        private void AddConnectSection()
        {
            _serverList = new XLinearLayoutView();
            _serverList.WidthFillParent = true;
            // The empty layout view looks stupid with no margins
            _serverList.Margins = new XThickness(9, 9);
            _serverList.Borders = new XThickness(0, 0, 0, 1);
            _serverList.BorderColor = Theme.LightBorderColor;
            // Building right away shows the "Looking for Tournament Servers..." message when no
            // server has been found yet.
            RebuildServersTable();

            _pageLayout.Add(Theme2.HeadingDarkDivider("Tournament Servers"));
            _pageLayout.Add(_serverList);

            // When the list of tournament servers changes, rebuild the list of tournament server options
            _tourneyWebClient.TourneyServers.CollectionChanged += (s, e) =>
            {
                RebuildServersTable();
            };
        }

        private void RebuildServersTable()
        {
            // PostIfNotOnUIThread returns true when it has queued the call, so this call stops and
            // the queued call does the work on the UI thread.
            if (PostIfNotOnUIThread(RebuildServersTable))
                return;

            // Working on a copy means that sorting and iterating do not touch the live collection
            // that scanning may change.
            List<ServerConnection> servers = _tourneyWebClient.TourneyServers.SafeCopy();
            servers.Sort((a, b) => a.IPAddress.ToString().CompareTo(b.IPAddress.ToString()));

            // Suspending layout around the clear-and-refill stops a layout pass from running for
            // each child that is added.
            SuspendLayout();
            _serverList.Clear();
            if (servers.Count == 0)
            {
                XTextView emptyMessageText = Theme2.Text("Looking for Tournament Servers...\n\nOn another device select Tools, Tournament Server, Enable Tournament Server.");
                emptyMessageText.Padding = new XThickness(3, 9);
                _serverList.Add(emptyMessageText);
            }
            else
            {
                foreach (ServerConnection server in servers)
                    _serverList.Add(ServerItem(server));
            }
            ResumeLayout();
        }

        /// <summary>
        /// Builds a three-row grid: the title and button in row 0, the status and IP in row 1, and
        /// the error text across both columns in row 2. Bindings keep the text, colour and
        /// visibility live, but the button mode is fixed from ConnectedServer at build time, which
        /// is why a connection change triggers a rebuild.
        /// </summary>
        private XTableLayoutView ServerItem(ServerConnection server)
        {
            const int COLUMN_CONNECT_BUTTON = 1;

            // Create the view
            XTableLayoutView serverItem = new XTableLayoutView();
            serverItem.WidthFillParent = true;
            serverItem.Padding = new XThickness(3, 9);
            serverItem.Borders = new XThickness(0, 1, 0, 0);
            serverItem.BorderColor = Theme.LightBorderColor;

            // Create the component views
            XTextView titleText = new XTextView();
            titleText.BoldFont = true;
            titleText.BindToSource(nameof(XTextView.Text), server, nameof(server.TournamentTitle));

            XTextView statusText = new XTextView();
            statusText.BindToSource(nameof(XTextView.Text), server, nameof(server.ConnectionStatusString));
            statusText.BindToSource(nameof(XTextView.ForeColor), server, nameof(server.ConnectionStatusColor));

            XTextView ipString = new XTextView(server.IPAddress.ToString());
            ipString.FontSize *= 0.8f;
            ipString.TextAlign = XContentAlignment.MiddleRight;
            ipString.Padding = new XThickness(5, 0);

            XTextView errorStatusText = new XTextView();
            errorStatusText.ForeColor = Theme.ErrorTextColor;
            errorStatusText.BindToSource(nameof(XTextView.Text), server, nameof(server.ErrorString));
            errorStatusText.BindToSource(nameof(XTextView.Visible), server, nameof(server.HasError));

            XCustomButton btnConnectDisconnect = new XCustomButton();

            // Configure the component views
            if (_tourneyWebClient.ConnectedServer == null)
            {
                btnConnectDisconnect.Text = "Connect";
                btnConnectDisconnect.Click += (s, e) =>
                {
                    BtnConnect_Click(btnConnectDisconnect, server);
                };
                btnConnectDisconnect.BindToSource(nameof(XView.Enabled), server, nameof(server.CanConnect));
            }
            else if (_tourneyWebClient.ConnectedServer == server)
            {
                btnConnectDisconnect.Text = "Disconnect";
                btnConnectDisconnect.Click += (s, e) =>
                {
                    BtnDisconnect_Click(btnConnectDisconnect, server);
                };
                btnConnectDisconnect.BindToSource(nameof(XView.Enabled), server, nameof(server.CanDisconnect));
                serverItem.BackColor = System.Drawing.Color.White;
            }
            else
            {
                btnConnectDisconnect.Text = "Connect";
                btnConnectDisconnect.Visible = false;
                // The hidden button keeps its space, so the title column stays the same width as
                // in the other rows.
                btnConnectDisconnect.GoneWhenNotVisible = false;
            }

            // Assemble the component views
            serverItem.SetCellView(0, 0, titleText);
            serverItem.SetCellView(0, COLUMN_CONNECT_BUTTON, btnConnectDisconnect);
            serverItem.SetCellView(1, 0, statusText);
            serverItem.SetCellView(1, 1, ipString);
            serverItem.SetCellView(2, 0, errorStatusText);
            serverItem.SetCellAlignment(btnConnectDisconnect, XContentAlignment.TopRight);
            serverItem.SetColumnWidths(-2, -1);
            serverItem.SetColSpan(errorStatusText, 2);
            return serverItem;
        }

        /// <summary>
        /// async void lets this run as a click handler. After the connect attempt completes, the
        /// table is rebuilt so that the row buttons reflect the new state.
        /// </summary>
        private async void BtnConnect_Click(XCustomButton btn, ServerConnection server)
		{
			XLog.Assert(!_tourneyWebClient.IsConnected);
			await _tourneyWebClient.Connect(server, TourneyServerConnectionType.RemoteControl);
			RebuildServersTable();
		}

		private async void BtnDisconnect_Click(XCustomButton btn, ServerConnection server)
		{
			// When ConnectedServer is null, the method returns here without disconnecting or
			// rebuilding.
			if (!XLog.AssertNotNull(_tourneyWebClient.ConnectedServer, "ConnectedServer"))
				return;
			XLog.Assert(_tourneyWebClient.IsConnected);
			await _tourneyWebClient.Disconnect();
            RebuildServersTable();
		}
    }
