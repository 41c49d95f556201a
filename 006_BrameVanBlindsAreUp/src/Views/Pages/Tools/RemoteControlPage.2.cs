/*
 * Lists tournament servers found on the network and lets the user connect to one as a remote
 * control, or disconnect from it. The constructor creates the web client, mirrors its IsConnected
 * onto BlindsModel's IsConnectedAsRemoteControl, and shows a loading message. On first appearance,
 * a background thread adds the server list and removes that message. While the page is visible, a
 * scan runs after one second and then every five seconds, and it is cancelled when the page
 * disappears. The list is rebuilt on the UI thread whenever the server collection or the connected
 * server changes.
 */
using System;
using System.Timers;
using BrameVan.BlindsAreUp.Models.TourneyClient;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Views;
using XLib.Views.Messaging;
using BrameVan.BlindsAreUp.Models;
using Drawing = XLib.Drawing;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
	public class RemoteControlPage : XPageBaseView
	{
		private TourneyWebClient _tourneyWebClient;
		private Timer _timerScanForServers;
		private XLinearLayoutView _serverList;

		public RemoteControlPage(XPagesViewModel controlsViewModel)
			: base("RemoteControlPage", controlsViewModel)
		{
			Title = "Remote Control";

			_tourneyWebClient = new TourneyWebClient();
			_tourneyWebClient.BindToTarget("IsConnected", BlindsModel, "IsConnectedAsRemoteControl");

			_pageLayout = new XLinearLayoutView();
			_pageLayout.VerticalScrolling = true;
			AddOptionsSection();
			AddLoadingMessage(_pageLayout);
			ContentView = _pageLayout;

			_timerScanForServers = new Timer();
			// Interval is in milliseconds, so servers are rescanned every 5 seconds between Start
			// in OnAppearing and Stop in OnDisappearing; the Elapsed handler runs on a thread-pool
			// thread.
			_timerScanForServers.Interval = 5000;
			_timerScanForServers.Elapsed += (s, e) => _tourneyWebClient.StartScanForServers();
			// Rebuilding when ConnectedServer changes switches each row's button between Connect,
			// Disconnect and hidden.
			Bind(_tourneyWebClient, nameof(TourneyWebClient.ConnectedServer), RebuildServersTable, false);
		}

		protected override void OnFirstAppearanceBackgroundThread()
		{
			AddSection(_pageLayout, AddConnectSection);
			RemoveLoadingMessage(_pageLayout);
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			_timerScanForServers.Start();

			// Marks every known server as "Checking..." in black, so status left over from an
			// earlier visit isn't shown until the new scan reports.
			foreach (var server in _tourneyWebClient.TourneyServers)
			{
				server.ConnectionStatusString = "Checking...";
				server.ConnectionStatusColor = System.Drawing.Color.Black;
			}
			// The first scan starts one second after appearing, and the timer keeps scanning after
			// that.
			PostToBackgroundThreadDelayed(_tourneyWebClient.StartScanForServers, 1000);
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();
			_timerScanForServers.Stop();
			// Stopping the timer only prevents new scans; this also ends a scan that is already
			// running.
			_tourneyWebClient.CancelScanForServers();
		}

		private void AddOptionsSection()
		{
			_pageLayout.Add(Theme2.Heading("Options"));
			_pageLayout.Add(Theme2.Checkbox("Restore this device's settings on disconnect."));
		}

		private void AddConnectSection()
		{
			_serverList = new XLinearLayoutView();
			_serverList.WidthFillParent = true;
			_serverList.Margins = new Drawing.XThickness(9, 9);
			_serverList.Borders = new Drawing.XThickness(0, 0, 0, 1);
			_serverList.BorderColor = Theme.LightBorderColor;
			RebuildServersTable();

			_pageLayout.Add(Theme2.HeadingDarkDivider("Tournament Servers"));
			_pageLayout.Add(_serverList);
			// AddConnectSection runs once, on first appearance, so this handler is attached only
			// once.
			_tourneyWebClient.TourneyServers.CollectionChanged += (s, e) => RebuildServersTable();
		}

		private void RebuildServersTable()
		{
			// Collection and binding changes may fire off the UI thread; in that case the rebuild
			// is posted to the UI thread and this call returns.
			if (PostIfNotOnUIThread(RebuildServersTable))
				return;

			// Sorts a snapshot, so the shared collection isn't reordered while a scan may be
			// adding to it.
			var servers = _tourneyWebClient.TourneyServers.SafeCopy();
			servers.Sort((a, b) => a.IPAddress.ToString().CompareTo(b.IPAddress.ToString()));

			// Layout is suspended so that clearing and re-adding rows is laid out once, at
			// ResumeLayout.
			SuspendLayout();
			_serverList.Clear();
			if (servers.Count == 0)
			{
				var text = Theme2.Text("Looking for Tournament Servers...\n\nOn another device select Tools, Tournament Server, Enable Tournament Server.");
				text.Padding = new Drawing.XThickness(3, 9);
				_serverList.Add(text);
			}
			else
			{
				foreach (var server in servers)
				{
					_serverList.Add(ServerItem(server));
				}
			}
			ResumeLayout();
		}

		private XTableLayoutView ServerItem(ServerConnection server)
		{
			var serverItem = new XTableLayoutView();
			serverItem.WidthFillParent = true;
			serverItem.Padding = new Drawing.XThickness(3, 9);
			serverItem.Borders = new Drawing.XThickness(0, 1, 0, 0);
			serverItem.BorderColor = Theme.LightBorderColor;

			var titleText = new XTextView();
			titleText.BoldFont = true;
			titleText.BindToSource(nameof(titleText.Text), server, nameof(server.TournamentTitle));

			var connectionStatus = new XTextView();
			var ipAddress = new XTextView(server.IPAddress.ToString());
			ipAddress.FontSize *= 0.8f;
			ipAddress.TextAlign = XContentAlignment.MiddleRight;
			ipAddress.Padding = new Drawing.XThickness(5, 0);

			var errorMessage = new XTextView();
			errorMessage.ForeColor = Theme.ErrorTextColor;

			var btnConnectDisconnect = new XCustomButton();
			connectionStatus.BindToSource(nameof(connectionStatus.Text), server, nameof(server.ConnectionStatusString));
			connectionStatus.BindToSource(nameof(connectionStatus.ForeColor), server, nameof(server.ConnectionStatusColor));
			errorMessage.BindToSource(nameof(errorMessage.Text), server, nameof(server.ErrorString));
			errorMessage.BindToSource(nameof(errorMessage.Visible), server, nameof(server.HasError));
			// With no connection, every row offers Connect, enabled by the server's CanConnect.
			// Only the connected server's row offers Disconnect and gets a white background.
			if (_tourneyWebClient.ConnectedServer == null)
			{
				btnConnectDisconnect.Text = "Connect";
				btnConnectDisconnect.Click += (s, e) => BtnConnect_Click(btnConnectDisconnect, server);
				btnConnectDisconnect.BindToSource(nameof(btnConnectDisconnect.Enabled), server, nameof(server.CanConnect));
			}
			else if (_tourneyWebClient.ConnectedServer == server)
			{
				btnConnectDisconnect.Text = "Disconnect";
				btnConnectDisconnect.Click += (s, e) => BtnDisconnect_Click(btnConnectDisconnect, server);
				btnConnectDisconnect.BindToSource(nameof(btnConnectDisconnect.Enabled), server, nameof(server.CanDisconnect));
				serverItem.BackColor = System.Drawing.Color.White;
			}
			else
			{
				// When another server is connected, the button is hidden but still takes up space,
				// so the rows stay aligned.
				btnConnectDisconnect.Text = "Connect";
				btnConnectDisconnect.Visible = false;
				btnConnectDisconnect.GoneWhenNotVisible = false;
			}

			// Row 0 holds the title and button, row 1 holds the status and IP address, and row 2
			// holds the error message spanning both columns.
			serverItem.SetCellView(0, 0, titleText);
			serverItem.SetCellView(0, 1, btnConnectDisconnect);

			serverItem.SetCellView(1, 0, connectionStatus);
			serverItem.SetCellView(1, 1, ipAddress);

			serverItem.SetCellView(2, 0, errorMessage);

			serverItem.SetCellAlignment(btnConnectDisconnect, XContentAlignment.TopRight);
			serverItem.SetColumnWidths(-2, -1);
			serverItem.SetColSpan(errorMessage, 2);
			return serverItem;
		}

		private async void BtnConnect_Click(XCustomButton btn, ServerConnection server)
		{
			// Connect is offered only when nothing is connected. The explicit rebuild after the
			// await refreshes the rows once the attempt finishes.
			XLog.Assert(!_tourneyWebClient.IsConnected);
			await _tourneyWebClient.Connect(server, TourneyServerConnectionType.RemoteControl);
			RebuildServersTable();
		}

		private async void BtnDisconnect_Click(XCustomButton btn, ServerConnection server)
		{
			// Returns without disconnecting if no server is connected.
			if (!XLog.AssertNotNull(_tourneyWebClient.ConnectedServer, "ConnectedServer"))
				return;
			XLog.Assert(_tourneyWebClient.IsConnected);
			await _tourneyWebClient.Disconnect();
			RebuildServersTable();
		}

	}
}
