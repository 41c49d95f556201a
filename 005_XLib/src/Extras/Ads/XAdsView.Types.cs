using XLib.Native.Views;
using XLib.Services;
using XLib.Views;

namespace XLib.Extras.Ads
{
	/// <summary>
	/// Consent state reported by IAdsConsent; Unconfirmed means no firm answer yet either way.
	/// </summary>
	public enum AdsConsentStatus
	{
		/// <summary>
		/// Probably UserIsInGlobalScopeUnSetEea, which could go either way
		/// </summary>
		Unconfirmed,

		/// <summary>
		/// UserIsInEeaOrUnknownRequiredToGetConsent
		/// </summary>
		ConfirmedAgreed,

		/// <summary>
		/// UserIsInEeaOrUnknownRequiredToGetConsent
		/// </summary>
		ConfirmedRejected,

		/// <summary>
		/// UserHasNoConsentChoiceUnknownSetNotEeaByApp
		/// </summary>
		NotRequired,
	}


	/// <summary>
	/// Factory each platform supplies to create its native view for an XAdsView.
	/// </summary>
	public delegate INativeAdsView CreateAdsViewMethod (XAdsView xAdsView);

	public interface INativeAdsView : INativeView
	{
		void InitAds ();
		/// <summary>
		/// Separate from InitAds so loading can wait until it is allowed.
		/// </summary>
		void CanBeginLoadingAds ();
	}
}
