/*
 * Ads consent contract: two async show methods, a disable switch and the current status.
 */
using System.Threading.Tasks;
using XLib.Extras.Ads;

namespace XLib.Services.AdsConsent
{
	public interface IAdsConsent
	{
		Task<bool> ShowIfNecessaryAsync ();
		Task<bool> ShowAsync ();

		bool DisableConsentSystem { get; set; }

		AdsConsentStatus AdsConsentStatus { get; }
	}
}
