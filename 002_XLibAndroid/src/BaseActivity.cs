using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using XLib;
using XLib.Views;
using XLibAndroid.Native;
using XLibAndroid.Native.Internal.FilePicker;

namespace XLibAndroid
{
	/// <summary>
	/// The base of an XLib app's activity: it starts XPlatform with the Android platform and views,
	/// hosts the application's AppView as its content, and passes the activity's lifecycle, back
	/// presses, keys and results on to XPlatform and the XApplication.
	/// </summary>
	public class BaseActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		private LinearLayout _mainLayout;

		private AndroidPlatform _platform;

		private NetworkCallbackHandler _networkCallback;

		private XApplication _application;

		private bool _sleeping;

		private long _lastBackPressMillis;

		/// <summary>
		/// Within this time a second back press leaves the app when NavigateBackTwiceToExit is set.
		/// </summary>
		private const int BackTwiceMillis = 2000;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			_mainLayout = new LinearLayout(this);
			_mainLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			SetContentView(_mainLayout);
			_platform = new AndroidPlatform(this);
			XPlatform.Init(_platform, new AndroidViews(this, _mainLayout));
			XPlatform.OnApplicationChanged += OnApplicationChanged;
			OnBackPressedDispatcher.AddCallback(new OnBackPressedCallbackHandler(OnNavigateBack));
			_networkCallback = new NetworkCallbackHandler(XPlatform.NotifyNetworkAvailabilityChanged);
			(GetSystemService(ConnectivityService) as ConnectivityManager)?.RegisterDefaultNetworkCallback(_networkCallback);
		}

		/// <summary>
		/// Leaves the activity when the application asks to exit.
		/// </summary>
		private void OnApplicationChanged()
		{
			if (_application != null)
			{
				_application.AppExit -= Application_AppExit;
			}
			_application = XPlatform.Application;
			if (_application != null)
			{
				_application.AppExit += Application_AppExit;
			}
		}

		private void Application_AppExit(object sender, EventArgs e)
		{
			Finish();
		}

		protected override void OnStart()
		{
			base.OnStart();
			XApplication application = XPlatform.Application;
			if (application != null && !application.Started)
			{
				application.OnStart();
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			XPlatform.NotifyDeviceResume();
			if (_sleeping)
			{
				_sleeping = false;
				XPlatform.Application?.OnResume();
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
			_sleeping = true;
			XPlatform.Application?.OnSleep();
			XPlatform.NotifyDevicePause();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_networkCallback != null)
			{
				(GetSystemService(ConnectivityService) as ConnectivityManager)?.UnregisterNetworkCallback(_networkCallback);
				_networkCallback = null;
			}
			XPlatform.OnApplicationChanged -= OnApplicationChanged;
			XPlatform.Application?.OnDestroy();
			XPlatform.NotifyDeviceDestroy();
			AndroidPlatform.OnDestroy();
			if (XPlatform.Tweaks.Android.KillProcessAfterOnDestroy)
			{
				Process.KillProcess(Process.MyPid());
			}
		}

		/// <summary>
		/// Back goes to the application first; when it does not take it, the activity is left (on
		/// the second press in time, when the tweak asks for two).
		/// </summary>
		private void OnNavigateBack()
		{
			if (XPlatform.Application != null && XPlatform.Application.OnNavigateBack())
			{
				return;
			}
			if (XPlatform.Tweaks.Android.NavigateBackTwiceToExit)
			{
				long now = Environment.TickCount64;
				if (now - _lastBackPressMillis > BackTwiceMillis)
				{
					_lastBackPressMillis = now;
					XPlatform.NotificationMessage("Press back again to exit");
					return;
				}
			}
			Finish();
		}

		/// <summary>
		/// Keys other than back go to the application's view first.
		/// </summary>
		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			XView appView = XPlatform.Application?.AppView;
			if (appView != null && keyCode != Keycode.Back)
			{
				XViewUIEventArgs args = new XViewUIEventArgs(appView, XViewUIEventType.KeyDown, e.ToXKeys());
				appView.NotifyFromNativeView(args);
				if (args.Handled)
				{
					return true;
				}
			}
			return base.OnKeyDown(keyCode, e);
		}

		public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			XView appView = XPlatform.Application?.AppView;
			if (appView != null && keyCode != Keycode.Back)
			{
				XViewUIEventArgs args = new XViewUIEventArgs(appView, XViewUIEventType.KeyUp, e.ToXKeys());
				appView.NotifyFromNativeView(args);
				if (args.Handled)
				{
					return true;
				}
			}
			return base.OnKeyUp(keyCode, e);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			_platform?.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			FilePickerImplementation.GetInstance(this).OnActivityResult(requestCode, resultCode, data);
		}

		/// <summary>
		/// Full screen is put back when the window regains focus, since the system shows the bars
		/// again while another window is on top.
		/// </summary>
		public override void OnWindowFocusChanged(bool hasFocus)
		{
			base.OnWindowFocusChanged(hasFocus);
			if (hasFocus)
			{
				_platform?.RestoreImmersiveFullScreen();
			}
		}
	}
}
