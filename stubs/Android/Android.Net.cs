// Stand-in for Android.Net and Android.Webkit of Mono.Android: URIs, connectivity that follows
// this machine's network, and a web view that keeps the page it was given and reports it
// loaded.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		private readonly string _uri;

		private Uri(string uri) => _uri = uri;

		public static Uri Parse(string uriString) => new Uri(uriString);

		public string Scheme => _uri.IndexOf(':') is int i && i > 0 ? _uri.Substring(0, i) : null;

		public override string ToString() => _uri;
	}

	public class Network : Java.Lang.Object
	{
	}

	public enum NetCapability
	{
		Internet = 12,
	}

	public class NetworkCapabilities : Java.Lang.Object
	{
		public bool HasCapability(NetCapability capability) => capability == NetCapability.Internet;
	}

	/// <summary>
	/// The active network is this machine's: present while any of its interfaces is up.
	/// </summary>
	public class ConnectivityManager : Java.Lang.Object
	{
		private readonly List<NetworkCallback> _callbacks = new List<NetworkCallback>();

		public class NetworkCallback : Java.Lang.Object
		{
			public virtual void OnAvailable(Network network) { }
			public virtual void OnUnavailable() { }
			public virtual void OnLost(Network network) { }
		}

		public Network ActiveNetwork => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? new Network() : null;

		public NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities();

		/// <summary>
		/// As on Android, the callback hears at once about the network now up.
		/// </summary>
		public void RegisterDefaultNetworkCallback(NetworkCallback networkCallback)
		{
			_callbacks.Add(networkCallback);
			Network network = ActiveNetwork;
			if (network != null)
				networkCallback.OnAvailable(network);
		}

		public void UnregisterNetworkCallback(NetworkCallback networkCallback) => _callbacks.Remove(networkCallback);
	}
}

namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageFinished(WebView view, string url) { }
	}

	/// <summary>
	/// Keeps the HTML or URL it was given, runs no script, and tells its client the page finished
	/// loading (from the UI thread's queue).
	/// </summary>
	public class WebView : Android.Views.View
	{
		private readonly List<string> _history = new List<string>();
		private WebViewClient _client;

		public WebView(Context context) : base(context)
		{
			Focusable = true;
		}

		public WebSettings Settings { get; } = new WebSettings();

		public string Url => _history.Count == 0 ? null : _history[_history.Count - 1];

		public string Data { get; private set; }

		public void SetWebViewClient(WebViewClient client) => _client = client;

		private void Loaded(string url)
		{
			_history.Add(url);
			if (!Post(() => _client?.OnPageFinished(this, url)))
				_client?.OnPageFinished(this, url);
		}

		public void LoadUrl(string url)
		{
			if (url.StartsWith("javascript:", StringComparison.Ordinal))
				return;
			Data = null;
			Loaded(url);
		}

		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			Data = data;
			Loaded(baseUrl ?? "about:blank");
		}

		public bool CanGoBack() => _history.Count > 1;

		public void GoBack()
		{
			if (!CanGoBack())
				return;
			_history.RemoveAt(_history.Count - 1);
			string url = _history[_history.Count - 1];
			_history.RemoveAt(_history.Count - 1);
			Loaded(url);
		}
	}
}
