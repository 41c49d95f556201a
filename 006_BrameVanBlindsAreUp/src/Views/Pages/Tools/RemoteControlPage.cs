/*
 * Lets this device find tournament servers and connect to one of them as a remote control. A
 * TourneyWebClient keeps the server list, and its IsConnected value is pushed into the blinds
 * model. Scanning runs only while the page is visible: one scan is posted a second after the page
 * appears, and then a timer repeats the scan every five seconds until the page disappears. The
 * server list is rebuilt on the UI thread from a sorted copy whenever the servers or the connected
 * server change, and after each connect or disconnect.
 */
using System;
using System.Drawing;
using System.Timers;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.TourneyClient;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools;

/// <summary>
/// Tool for the operator to enable a remote control for the tournament clock
/// </summary>
public class RemoteControlPage : XPageBaseView {

	private XLinearLayoutView _pageLayout;
	private TourneyWebClient _tourneyWebClient;
	/// <summary>
	/// A System.Timers.Timer raises Elapsed on a thread-pool thread, so scans start off the UI
	/// thread.
	/// </summary>
	private System.Timers.Timer _timerScanForServers;
	private XLinearLayoutView _serverList;

	public RemoteControlPage(XPageViewType a, XPagesViewModel b) : base(a, b) {

		Title = "Remote Control";

		_tourneyWebClient = new TourneyWebClient();
		// Keeps BlindsModel.IsConnectedAsRemoteControl in step with the client's connection state.
		_tourneyWebClient.BindToTarget("IsConnected", BlindsModel, "IsConnectedAsRemoteControl");

		_pageLayout = new XLinearLayoutView() {
			VerticalScrolling = true
		};
		AddOptionsSection();
		AddLoadingMessage(_pageLayout);

		ContentView = _pageLayout;

		_timerScanForServers = new System.Timers.Timer() {
			Interval = 5000
		};
		_timerScanForServers.Elapsed += (s, e) => {
			_tourneyWebClient.StartScanForServers();
		};

		// Changing the connected server rebuilds the list, because every row's button depends on
		// which server is connected.
		Bind(_tourneyWebClient, nameof(TourneyWebClient.ConnectedServer), RebuildServersTable);
	}

	/// <summary>
	/// The server section is added from the background first-appearance hook, and only after that
	/// is the loading placeholder removed.
	/// </summary>
	protected override void OnFirstAppearanceBackgroundThread() {
		AddSection(_pageLayout, AddConnectSection);
		RemoveLoadingMessage(_pageLayout);
	}

	public override void OnAppearing() {
		base.OnAppearing();

		_timerScanForServers.Start();

		// Resets the shown status of known servers until the next scan reports fresh results.
		foreach (var s in _tourneyWebClient.TourneyServers) {
			s.ConnectionStatusString = "Checking...";
			s.ConnectionStatusColor = Color.Black;
		}

		XObject.PostToBackgroundThreadDelayed(_tourneyWebClient.StartScanForServers, 1000);
	}

	public override void OnDisappearing() {
		base.OnDisappearing();

		_timerScanForServers.Stop();
		// Stops the periodic scans and also cancels a scan that is already running, so nothing
		// keeps scanning after the page leaves view.
		_tourneyWebClient.CancelScanForServers();
	}

	private void AddOptionsSection() {
		_pageLayout.Add(Theme2.Heading("Options"));
		_pageLayout.Add(Theme2.Checkbox("Restore this device's settings on disconnect."));
	}

	private void AddConnectSection() {
		_serverList = new XLinearLayoutView() {
			WidthFillParent = true,
			Margins = new XThickness(9, 9),
			Borders = new XThickness(0, 0, 0, 1),
			BorderColor = Theme.LightBorderColor
		};

		RebuildServersTable();

		_pageLayout.Add(Theme2.HeadingDarkDivider("Tournament Servers", 12));
		_pageLayout.Add(_serverList);

		// The collection may change from scan threads, so RebuildServersTable moves itself onto
		// the UI thread.
		_tourneyWebClient.TourneyServers.CollectionChanged += (s, e) => {
			RebuildServersTable();
		};
	}

	private void RebuildServersTable() {

		// When called off the UI thread, it reposts itself there and returns.
		if (PostIfNotOnUIThread(RebuildServersTable)) return;

		var servers = _tourneyWebClient.TourneyServers.OwnSafeCopy();
		servers.Sort((a, b) => a.IPAddress.ToString().CompareTo(b.IPAddress.ToString()));

		SuspendLayout();
		_serverList.Clear();

		if (servers.Count == 0) {
			var txt = Theme2.Text("Looking for Tournament Servers...\n\nOn another device select Tools, Tournament Server, Enable Tournament Server.");
			txt.Padding = new XThickness(3, 9);
			_serverList.Add(txt);
		}
		else {

			foreach (var server in servers) {
				_serverList.Add(ServerItem(server));
			}
		}
		ResumeLayout();
	}

	private XTableLayoutView ServerItem(ServerConnection server) {
		var cell = new XTableLayoutView() {
			WidthFillParent = true,
			Padding = new XThickness(3, 9),
			Borders = new XThickness(0, 1, 0, 0),
			BorderColor = Theme.LightBorderColor
		};

		var lblTitle = new XTextView() {
			BoldFont = true
		};
		lblTitle.BindToSource("Text", server, "TournamentTitle");

		var lblStatus = new XTextView();
		var lblIPAddress = new XTextView(server.IPAddress.ToString()) {
			TextAlign = XContentAlignment.MiddleRight,
			Padding = new XThickness(5, 0),
		};
		lblIPAddress.FontSize *= 0.8f;
		var lblError = new XTextView() {
			ForeColor = Theme.ErrorTextColor
		};
		var btnConnectDisconnect = new XCustomButton();

		lblStatus.BindToSource("Text", server, nameof(ServerConnection.ConnectionStatusString));
		lblStatus.BindToSource("ForeColor", server, nameof(ServerConnection.ConnectionStatusColor));
		lblError.BindToSource("Text", server, nameof(ServerConnection.ErrorString));
		lblError.BindToSource("Visible", server, nameof(ServerConnection.HasError));

		// There are three button states: with no connection each row can Connect, limited by
		// CanConnect; the connected row shows Disconnect and a white background; any other row
		// hides its button while still reserving its space, so all rows line up.
		if (_tourneyWebClient.ConnectedServer == null) {
			btnConnectDisconnect.Text = "Connect";
			btnConnectDisconnect.Click += (s, e) => {
				BtnConnect_Click(btnConnectDisconnect, server);
			};
			btnConnectDisconnect.BindToSource("Enabled", server, nameof(ServerConnection.CanConnect));
		}
		else if (_tourneyWebClient.ConnectedServer == server) {
			btnConnectDisconnect.Text = "Disconnect";
			btnConnectDisconnect.Click += (s, e) => {
				BtnDisconnect_Click(btnConnectDisconnect, server);
			};
			btnConnectDisconnect.BindToSource("Enabled", server, nameof(ServerConnection.CanDisconnect));
			cell.BackColor = Color.White;
		}
		else {
			btnConnectDisconnect.Text = "Connect";
			btnConnectDisconnect.Visible = false;
			btnConnectDisconnect.GoneWhenNotVisible = false;
		}

		cell.SetCellView(0, 0, lblTitle);
		cell.SetCellView(0, 1, btnConnectDisconnect);
		cell.SetCellView(1, 0, lblStatus);
		cell.SetCellView(1, 1, lblIPAddress);
		cell.SetCellView(2, 0, lblError);
		cell.SetCellAlignment(btnConnectDisconnect, XContentAlignment.TopRight);
		cell.SetColumnWidths(-2, -1);
		// The error line spans both columns under the status row and shows only while the server
		// reports an error.
		cell.SetColSpan(lblError, 2);

		return cell;
	}

	private async void BtnConnect_Click(XCustomButton a, ServerConnection b) {
		XLog.Assert(!_tourneyWebClient.IsConnected, nameof(BtnConnect_Click));
		// Connects in remote-control mode, then rebuilds the rows so their buttons match the new
		// connection state.
		await _tourneyWebClient.Connect(b, TourneyServerConnectionType.RemoteControl);
		RebuildServersTable();
	}

	private async void BtnDisconnect_Click(XCustomButton a, ServerConnection b) {
		// Returns early when no server is connected, so Disconnect is not called with nothing to
		// disconnect.
		if (!XLog.AssertNotNull(_tourneyWebClient.ConnectedServer, nameof(_tourneyWebClient.ConnectedServer), nameof(BtnDisconnect_Click))) return;
		XLog.Assert(_tourneyWebClient.IsConnected, nameof(BtnDisconnect_Click), nameof(BtnDisconnect_Click));

		await _tourneyWebClient.Disconnect();
		RebuildServersTable();
	}
}
