// Stand-in for the AdMob consent service (XLibAndroidAdMob.Services.AdsConsent.AndroidAdsConsent):
// registered as XLib's IAdsConsent; consent is never required, so no form is ever shown.
using System.Threading.Tasks;
using XLib.Extras.Ads;
using XLib.Services;
using XLib.Services.AdsConsent;

namespace XLibAndroidAdMob.Services.AdsConsent
{
	public class AndroidAdsConsent : IAdsConsent
	{
		/// <summary>
		/// Makes this the IAdsConsent that XServices hands out.
		/// </summary>
		public static void RegisterService()
		{
			XServices.Register<IAdsConsent, AndroidAdsConsent>();
		}

		public bool DisableConsentSystem { get; set; }

		public AdsConsentStatus AdsConsentStatus => AdsConsentStatus.NotRequired;

		/// <summary>
		/// Nothing is shown: false.
		/// </summary>
		public Task<bool> ShowIfNecessaryAsync() => Task.FromResult(false);

		public Task<bool> ShowAsync() => Task.FromResult(false);
	}
}
