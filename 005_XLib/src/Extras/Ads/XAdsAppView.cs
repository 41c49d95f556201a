/*
 * A two-row table layout that stacks an ads view and a main view in column 0 and decides whether
 * the ads view is shown. AdsAtTop and MainView rebuild the rows through UpdateAdsLayout. ShowAds,
 * ForceHideAds and CanBeginLoadingAds feed UpdateAdsView, which initialises ads the first time
 * they become visible. If the ads view cannot be built, CanShowAds is false and every ads update
 * becomes a no-op.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Views;
using XLib.Drawing;

namespace XLib.Extras.Ads;

public class XAdsAppView : XTableLayoutView
{
	public static bool ShowAdsInDebugBuild = true;

	XAdsView _adsView;
	XView _mainView;
	static readonly XProperty<bool> ShowAdsProperty = new XProperty<bool>("ShowAds", true);
	bool _forceHideAds;
	bool _beginLoadingAds;
	Color _adsViewBackColor = Color.Black;
	Color _adsViewBorderColor = Color.Black;
	int _adsViewBorderThickness = 1;
	bool _adsAtTop = true;

	public XAdsAppView(string name = "AdsAppView") : base(name)
	{
		FillParent = true;
		SetCellView(0, 0, null);
		SetCellView(1, 0, null);

		// A failure here leaves _adsView null. UpdateAdsView checks for that and returns early,
		// and the colour and UseCMP setters skip the view.
		try
		{
			_adsView = new XAdsView();
			CanShowAds = true;
			_adsView.WidthFillParent = true;
		}
		catch (Exception exception)
		{
			_adsView = null;
			CanShowAds = false;
			XLog.Error(exception);
		}
	}

	public bool AdsAtTop
	{
		get => _adsAtTop;
		// Acts only on a real change. It rebuilds both rows and then re-applies visibility.
		set
		{
			if (_adsAtTop != value)
			{
				_adsAtTop = value;
				UpdateAdsLayout();
				UpdateAdsView();
			}
		}
	}

	public bool UseCMP
	{
		get => _adsView?.UseCMP ?? false;
		set
		{
			if (_adsView != null) _adsView.UseCMP = value;
		}
	}

	void UpdateAdsLayout()
	{
		// Both cells are cleared first, so the old arrangement is gone before the two views are
		// placed in their new rows.
		SuspendLayout();

		SetCellView(0, 0, null);
		SetCellView(1, 0, null);

		if (_adsAtTop)
		{
			SetRowHeight(0, -1);
			SetRowHeight(1, -2);

			SetCellView(0, 0, _adsView);
			SetCellView(1, 0, _mainView);
		}
		else
		{
			SetRowHeight(0, -2);
			SetRowHeight(1, -1);

			SetCellView(0, 0, _mainView);
			SetCellView(1, 0, _adsView);
		}

		ResumeLayout();
	}

	public bool CanShowAds { get; private set; }

	public bool ShowAds
	{
		get => ShowAdsProperty.Get(this);
		set
		{
			// UpdateAdsView runs only when the property's Set returns true.
			if (ShowAdsProperty.Set(this, value))
			{
				UpdateAdsView();
			}
		}
	}

	public bool ForceHideAds
	{
		get => _forceHideAds;
		set
		{
			if (_forceHideAds != value)
			{
				_forceHideAds = value;
				UpdateAdsView();
			}
		}
	}

	public bool CanBeginLoadingAds
	{
		get => _beginLoadingAds;
		// There is no change check, so each assignment re-runs UpdateAdsView and may call
		// CanBeginLoadingAds on the ads view again.
		set
		{
			_beginLoadingAds = value;
			UpdateAdsView();
		}
	}

	public XAdsView AdsView => _adsView;

	/// <summary>
	/// The initial field values are not pushed to the ads view. The view changes only when one of
	/// these setters is called.
	/// </summary>
	public Color AdsViewBackColor
	{
		get => _adsViewBackColor;
		set
		{
			_adsViewBackColor = value;
			if (_adsView != null) _adsView.BackColor = _adsViewBackColor;
		}
	}

	public Color AdsViewBorderColor
	{
		get => _adsViewBorderColor;
		set
		{
			_adsViewBorderColor = value;
			if (_adsView != null) _adsView.BorderColor = _adsViewBorderColor;
		}
	}

	public int AdsViewBorderThickness
	{
		get => _adsViewBorderThickness;
		set
		{
			_adsViewBorderThickness = value;
			if (_adsView != null) _adsView.Borders = new XThickness(0, 0, 0, _adsViewBorderThickness);
		}
	}


	public XView MainView
	{
		get => _mainView;
		set
		{
			_mainView = value;
			UpdateAdsLayout();
		}
	}

	void UpdateAdsView()
	{
		if (_adsView == null)
		{
			return;
		}

		try
		{
			// Ads show only when all three flags agree. InitAds runs once, guarded by Initialsed.
			if (CanShowAds && ShowAds && !ForceHideAds)
			{
				if (!_adsView.Initialsed) _adsView.InitAds();
				_adsView.Visible = true;
				if (CanBeginLoadingAds) _adsView.CanBeginLoadingAds();
			}
			else
			{
				_adsView.Visible = false;
			}
		}
		catch (Exception exception)
		{
			XLog.Error(exception, "Failed to create Ads View");
		}
	}


}
