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
	/// HTML viewer that reports load, scroll and anchor events to its XWebView; scrolls made by
	/// code are filtered out via _userScroll.
	/// </summary>
	public class AndroidWebView : AndroidBaseView, INativeWebView, ObservableWebView.ScrollChangedCallback
	{
		private ObservableWebView _webView;
		private bool _loadingBlankPage;
		private bool _loadingUserPage;
		/// <summary>
		/// True means the next scroll came from the user; scrolling by code clears it so OnScroll
		/// skips that one event.
		/// </summary>
		private bool _userScroll = true;
		private int _scrollTo = -1;

		#region Construction
		public AndroidWebView(Context context, XWebView xWebView)
			: base(context, xWebView)
		{
			try
			{
				_webView = new ObservableWebView(context);
				_webView.OnScrollChangedCallback = this;
				_webView.Settings.JavaScriptEnabled = true;
				_webView.SetWebViewClient(new MyWebViewClient(this));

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

		#region INativeWebView
		public XWebView _xWebView
		{
			get
			{
				return (XWebView)this.XView;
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
				// The blank page is loaded first so the user page starts from a fresh scroll
				// position; the flags let OnPageFinished tell the two loads apart.
				_loadingBlankPage = true;
				_webView.LoadUrl("about:blank");
			}
			catch (Exception ex)
			{
				XLog.Error(ex, "Failed to show blank page.");
			}

			try
			{
				_loadingUserPage = true;
				_webView.LoadDataWithBaseURL(null, _xWebView.Text, "text/html", "utf-8", null);
			}
			catch (Exception ex)
			{
				XLog.Error(ex, "Failed to show HTML text.");
			}
		}

		public void ScrollToElement(string elementId)
		{
			if (_webView == null) { return; }

			try
			{
				_userScroll = false;
				string url = "javascript:document.getElementById('" + EscapeJavaScriptString(elementId) + "').scrollIntoView();";
				_webView.LoadUrl(url);
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		private static string EscapeJavaScriptString(string value)
		{
			if (string.IsNullOrEmpty(value)) { return ""; }

			// Escapes backslash first so the escapes added after it are not doubled; the id sits
			// inside single quotes in script.
			return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
		}

		public void ScrollToY(int y)
		{
			if (_webView == null) { return; }

			try
			{
				_userScroll = false;
				_webView.ScrollTo(0, y);
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		public void NavigateBack()
		{
			if (_webView == null) { return; }

			try
			{
				if (_webView.CanGoBack())
				{
					_webView.GoBack();
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		#region ObservableWebView.ScrollChangedCallback
		public void OnScroll(int x, int y)
		{
			// Note:
			// This never fires when you browse using the native control.
			try
			{
				if (!_userScroll)
				{
					// We don't count scrolls that happened because the site owner has done
					// it themselves, for eg, by going to a specific part of the page.
					_userScroll = true;
				}
				else
				{
					int yPos = _webView.ScrollY;
					_xWebView.OnHtmlEvent(new XWebView.HtmlEventArgs(XWebView.HtmlEventType.Scroll, yPos));
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}
		#endregion

		private class MyWebViewClient : WebViewClient
		{
			private AndroidWebView _webView;

			public MyWebViewClient(AndroidWebView webView)
			{
				_webView = webView;
			}

			public override void OnPageFinished(WebView view, string url)
			{
				base.OnPageFinished(view, url);

				_webView.OnPageFinished(url);
			}
		}

		private void OnPageFinished(string url)
		{
			// The finish of the blank page is swallowed so only the user page reports Loaded.
			if (_loadingBlankPage && url == "about:blank")
			{
				_loadingBlankPage = false;
				return;
			}

			// Wait until after the blank page to send the loaded event, or
			// the HTML event handler will get the ScrollY of the blank page, which is 0.
			if (_loadingUserPage)
			{
				_loadingUserPage = false;
				// Loaded is sent on a background thread after a 100 ms pause so handlers see the
				// page's settled scroll position.
				XObject.PostToBackgroundThread(() =>
				{
					XObject.Pause(100);
					_xWebView.OnHtmlEvent(new XWebView.HtmlEventArgs(XWebView.HtmlEventType.DocumentCompleted));
				});
				return;
			}

			// Any other finish is treated as an in-page link; only URLs with a fragment matter.
			int iHash = url.LastIndexOf('#');
			if (iHash == -1)
			{
				return;
			}

			// Ugly url encoding necessary:
			//	onOverride: find a <<AnchorTag>> attribute value
			// 	onPageFinished: https://www.google.com/#<AnchorTag>
			//	After click back: https://www.google.com/#":"<<AnchorTag>>
			//  We know we're in trouble if we find a double quote or a percent in the string
			if (url.IndexOf('"', iHash) != -1)
			{
				return;
			}
			if (url.IndexOf('%', iHash) != -1)
			{
				return;
			}
			string scrollToFragment = url.Substring(iHash);

			try
			{
				_xWebView.OnHtmlEvent(new XWebView.HtmlEventArgs(XWebView.HtmlEventType.LinkClick, "", "", scrollToFragment));
				// The scroll that follows the anchor jump is not reported as a user scroll.
				_userScroll = false;
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}
		#endregion

		#region Android Specific
		public override void SaveInstanceState(ISettings settings, string path)
		{
			base.SaveInstanceState(settings, path);

			if (_webView != null)
			{
				int yPos = _webView.ScrollY;
				settings.SetInt(XObject.KeyPath(path, "_ScrollYPos"), yPos);
			}
		}

		public override void RestoreInstanceState(ISettings settings, string path)
		{
			base.RestoreInstanceState(settings, path);

			if (_webView != null)
			{
				// -1 when nothing was saved; DoScrollTo ignores values of zero or less.
				_scrollTo = settings.GetInt(XObject.KeyPath(path, "_ScrollYPos"), -1);
				DoScrollTo();
			}
		}

		private void ScrollToDelayed(int y)
		{
			_scrollTo = y;
			ScrollToDelayed();
		}

		private void ScrollToDelayed()
		{
			_webView.RemoveCallbacks(DoScrollTo);

			_userScroll = false;
			try
			{
				_webView.ScrollTo(0, _scrollTo);

				// Twice because of animation, otherwise I can't get it at the correct position after returning from a drill.
				_webView.PostDelayed(DoScrollTo, 400);
			}
			catch (Exception)
			{
			}
		}

		private void DoScrollTo()
		{
			try
			{
				if (_webView != null && _scrollTo > 0)
				{
					_userScroll = false;
					_webView.ScrollTo(0, _scrollTo);
					// Reset so the position is only applied once.
					_scrollTo = -1;
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}
		#endregion
	}
}
