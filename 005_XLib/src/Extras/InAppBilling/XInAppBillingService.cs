/*
 * Status values, a native billing contract and event kinds for in-app purchasing.
 */
using XLib.Services;
using XLib.Native;

namespace XLib.Extras.InAppBilling
{
	public enum XInAppBillingStatus 
	{
		Uninitialised,
		Initialising,
		Initialised,
		Failed,
	}

	public interface INativeInAppBilling
	{
		void RefreshInventoryAsync();
		/// <summary>
		/// The payload is optional and defaults to null. Both methods return void, so no result
		/// comes back from the call itself.
		/// </summary>
		void PurchaseAsync(string productIdentifier, string payload = null);
	}

	public enum XInAppBillingEvent
	{
		IabStatusChanged, 
		InventoryStatusChanged,
		PurchaseStarted,
		PurchaseSucceeded,
		PurchaseFailed,
		ConsumeStarted,
		ConsumeSucceeded,
		ConsumeFailed,
	}
}
