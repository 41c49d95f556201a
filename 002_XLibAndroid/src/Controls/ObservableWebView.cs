using Android.Content;
using Android.Webkit;

namespace XLibAndroid.Controls
{
	/// <summary>
	/// A web view that tells a callback when its content scrolls.
	/// </summary>
	public class ObservableWebView : WebView
	{
		public interface ScrollChangedCallback
		{
			void OnScroll(int x, int y);
		}

		public ObservableWebView(Context context) : base(context)
		{
		}

		public ScrollChangedCallback OnScrollChangedCallback { get; set; }

		protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
			base.OnScrollChanged(l, t, oldl, oldt);
			OnScrollChangedCallback?.OnScroll(l, t);
		}
	}
}
