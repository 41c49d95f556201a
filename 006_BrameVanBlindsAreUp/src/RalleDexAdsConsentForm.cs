/*
 * Shows the ads-consent dialog and keeps at most one open at a time, tracked in the static
 * _msgBox. ShowConsentForm first closes any open box, then builds a consent view from the stored
 * consent state and wraps it in a new message box. While the box is open it listens to the ShowAds
 * and CanRemoveAds change events. Agree and Reject save the user's choice before closing. Pay
 * closes the box and opens the Upgrades page. Every close path goes through CloseMessageBox, which
 * detaches the listeners and clears _msgBox.
 */
using System;
using System.Threading.Tasks;
using XLib;
using XLib.Extras.Ads;
using XLib.Views;

namespace BrameVan.BlindsAreUp;

public static class RalleDexAdsConsentForm
{
	/// <summary>
	/// Read each time a form is built, so a change affects only forms shown afterwards.
	/// </summary>
	public static string CaptionText = "Privacy and Data Protection";

	/// <summary>
	/// The open box, or null when none is open; every handler reaches the box through this field so
	/// that any of them can close it.
	/// </summary>
	private static XMessageBox _msgBox;
	
	//-----------

	public static Task ShowConsentFormAsync()
	{
		// The form has no close button, so the user must agree, reject or pay.
		return ShowConsentForm(showCloseButton: false);
	}
	
	public static Task ShowConsentFormWithCloseButtonAsync()
	{
		return ShowConsentForm(showCloseButton: true);
	}

	//--------

	private static async Task ShowConsentForm(bool showCloseButton)
	{
		// Closing first removes the previous box's Changed handlers before new ones are added
		// below, so each handler is subscribed at most once.
		CloseMessageBox();

		var c = new XAdsConsentView();
		c.CaptionText = CaptionText;
		c.PrivacyPolicyUrl = "http://www.product-site.example/privacy-policy/";
		// Preloads the stored consent status and its date, so the view can show the earlier
		// choice.
		c.SetUserSelectionInfo((AdsConsent)XAdsConsent.AdsConsent, XAdsConsent.AdsConsentDate);

		c.PayButtonMainText = "Pay for ad-free version";
		c.PayButtonExtraText = "";
		c.PayButtonGoneWhenNotVisible = false;
		// Initial state only; CanRemoveAds_Changed keeps it in sync while the box is open.
		c.PayButtonVisible = XAdsConsent.CanRemoveAds.Value;
		c.CloseButtonVisible = showCloseButton;
		
		c.AgreeButtonClicked += AdsConsentView_AgreeButtonClicked;
		c.RejectButtonClicked += AdsConsentView_RejectButtonClicked;
		c.PayButtonClicked += AdsConsentView_PayButtonClicked;
		c.CloseButtonClicked += AdsConsentView_CloseButtonClicked;

		_msgBox = new XMessageBox();
		_msgBox.CancelClicked += _msgBox_CancelClicked;
		if (XPlatform.IsAndroid) _msgBox.Caption = null;
		_msgBox.DialogView = c;
		_msgBox.DialogView.FillParent = true;
		_msgBox.Buttons = XMessageBoxButtons.Ok;

		// hide form when Ads are totally hidden
		if (!showCloseButton)
		{
			// Only the form without a close button watches ShowAds: if ads are switched off,
			// ShowAds_Changed closes it, since the forced choice is then pointless.
			XAdsConsent.ShowAds.Changed += ShowAds_Changed;
		}

		// hide pay button when CanRemoveAds is false
		XAdsConsent.CanRemoveAds.Changed += CanRemoveAds_Changed;

		await _msgBox.ShowAsync();
	}

	//--

	private static void ShowAds_Changed()
	{
		if (_msgBox != null)
		{
			if (!XAdsConsent.ShowAds.Value)
			{
				CloseMessageBox();
			}
		}
	}

	private static void CanRemoveAds_Changed()
	{
		// The pattern yields null when no box is open or its view is not a consent view, and then
		// the event is ignored.
		var c = _msgBox?.DialogView as XAdsConsentView;
		if (c != null)
		{
			c.PayButtonVisible = XAdsConsent.CanRemoveAds.Value;
		}
	}

	//--

	private static void AdsConsentView_AgreeButtonClicked()
	{
		try
		{
			// If saving throws, the error is logged and the box stays open, because
			// CloseMessageBox is skipped.
			XAdsConsent.SaveAdsConsent(AdsConsentStatus.ConfirmedAgreed);
			CloseMessageBox();
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}

	private static void AdsConsentView_RejectButtonClicked()
	{
		try
		{
			XAdsConsent.SaveAdsConsent(AdsConsentStatus.ConfirmedRejected);
			CloseMessageBox();
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}
	
	private static void AdsConsentView_PayButtonClicked()
	{
		try
		{
			// Closes before navigating; navigation happens only when the running application is a
			// RalleDexApp.
			CloseMessageBox();
			if (XPlatform.Application is RalleDexApp app)
			{
				app.MainAppView.ControlsViewModel.NavigateTo(ViewModels.XPageViewType.Upgrades, true);
			}
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}

	private static void AdsConsentView_CloseButtonClicked()
	{
		CloseMessageBox();
	}

	private static void _msgBox_CancelClicked(object sender, EventArgs e)
	{
		CloseMessageBox();
	}
	
	//--

	public static void CloseMessageBox()
	{
		// Does nothing when no box is open, so repeated calls from several handlers are harmless.
		// Failures are logged, not rethrown.
		try
		{
			if (_msgBox != null)
			{
				_msgBox.CancelClicked -= _msgBox_CancelClicked;
				_msgBox.Close(false);
				_msgBox = null;
				
				XAdsConsent.ShowAds.Changed -= ShowAds_Changed;
				XAdsConsent.CanRemoveAds.Changed -= CanRemoveAds_Changed;
			}
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}
}
