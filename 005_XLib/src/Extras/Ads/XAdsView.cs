/*
 * Wraps a platform ads view behind INativeAdsView. The view is created by the static
 * CreateAdsViewMethod delegate, and NativeAdsViewStub is used when the delegate is unset, returns
 * null or throws. InitAds and CanBeginLoadingAds forward to the native view and log exceptions.
 */
using System;
using System.Collections.Generic;
using XLib.Native;
using XLib.Native.Views;
using XLib.Views;
using XLib.Drawing;

namespace XLib.Extras.Ads;

public class XAdsView : XView
{
	INativeAdsView _nativeAdsView;

	public static CreateAdsViewMethod CreateAdsViewMethod;

	bool _adsInitialised;

	public string AdUnitId = "";
	public List<string> TestDeviceIds = new List<string>();

	public bool ForceTestAdsInDebugMode = true;

	public XAdsView() : base()
	{
		if (CreateAdsViewMethod != null)
		{
			try
			{
				_nativeAdsView = CreateAdsViewMethod.Invoke(this);
			}
			catch (Exception exception)
			{
				XLog.Error(exception);
			}
		}

		if (_nativeAdsView == null)
		{
			_nativeAdsView = new NativeAdsViewStub(this);
		}

		PaddingAll = 0;
		WidthFillParent = true;

		PersonalisedAdsConsentGiven = null;
	}

	public override INativeView NativeView
	{
		get
		{
			// Repeats the constructor's creation and fallback if the field is still null.
			if (_nativeAdsView == null)
			{
				if (CreateAdsViewMethod != null)
				{
					try
					{
						_nativeAdsView = CreateAdsViewMethod.Invoke(this);
					}
					catch (Exception exception)
					{
						XLog.Error(exception);
					}
				}

				if (_nativeAdsView == null)
				{
					_nativeAdsView = new NativeAdsViewStub(this);
				}
			}
			return _nativeAdsView;
		}
	}

	public INativeAdsView NativeAdsView => NativeView as INativeAdsView;

	public bool AdsServiceAvailable
	{    
		get => GetBool(false);
		set => Set(value);
	}

	public bool? PersonalisedAdsConsentGiven
	{
		get => Get<bool?>(null);
		set => Set(value);
	}

	public bool UseCMP { get; set; } = false;

	public bool Initialsed => _adsInitialised;

	public void InitAds()
	{
		if (!_adsInitialised)
		{
			try
			{
			// The flag is set before the native call. If that call throws, it is not retried, and
			// later calls only log a warning.
			_adsInitialised = true;
			NativeAdsView.InitAds();
			}
			catch (Exception exception)
			{
				XLog.Error(exception);
			}
		}
		else
		{
			XLog.Warning("AdsView already initialised.");
		}
	}

	public void CanBeginLoadingAds()
	{
		try
		{
		NativeAdsView.CanBeginLoadingAds();
		}
		catch (Exception exception)
		{
			XLog.Error(exception);
		}
	}
}
