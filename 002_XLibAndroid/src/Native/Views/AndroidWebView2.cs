using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using XLib;
using XLib.Native.Views;
using XLib.Views;
using XLibAndroid.Controls;

namespace XLibAndroid.Native.Views
{
	/// <summary>
	/// Plain HTML viewer without scroll or page-load reporting.
	/// </summary>
	public class AndroidWebView2 : AndroidBaseView, INativeWebView2
	{
		private WebView _webView;

		#region Construction
		public AndroidWebView2(Context context, XWebView2 xWebView2)
			: base(context, xWebView2)
		{
			try
			{
				_webView = new ObservableWebView(context);
				_webView.Settings.JavaScriptEnabled = true;

				this.AddView(_webView);
				this.ContentControl = _webView;
				OnXViewTextChanged();
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}
		#endregion

		#region INativeWebView2
		public XWebView2 _xWebView2
		{
			get
			{
				return (XWebView2)this.XView;
			}
		}

		protected override void OnXViewTextChanged()
		{
			XLog.AssertOnUIThread("OnXViewTextChanged");
			if (_webView == null) { return; }

			// The reason I put this in here is that
			// i don't know how to force the scroll position for a different page
			// from within the OnHtmlEvent event.
			try
			{
				// As in AndroidWebView, a blank page is loaded before the HTML so the new page
				// starts unscrolled.
				_webView.LoadUrl("about:blank");
			}
			catch (Exception ex)
			{
				XLog.Error(ex, "Failed to show blank page.");
			}

			try
			{
				_webView.LoadDataWithBaseURL(null, _xWebView2.Text, "text/html", "utf-8", null);
			}
			catch (Exception ex)
			{
				XLog.Error(ex, "Failed to show HTML text.");
			}
		}

		/// <summary>
		/// Shows the view's HTML again.
		/// </summary>
		public void Refresh()
		{
			OnXViewTextChanged();
		}
		#endregion
	}
}
