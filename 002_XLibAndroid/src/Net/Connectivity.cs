/*
 * Reads the device's network state from the connectivity service. The result is Unknown when the
 * service is unavailable and Internet when the active network reports the internet capability.
 * Otherwise it is None.
 */
using Android.Content;
using Android.Net;

namespace XLibAndroid.Net
{
	public enum NetworkAccess
	{
		Unknown,
		None,
		Internet,
	}

	/// <summary>
	/// The network state of the device, read from the connectivity service.
	/// </summary>
	public static class Connectivity
	{
		public static NetworkAccess PlatformNetworkAccess
		{
			get
			{
				ConnectivityManager manager = Android.App.Application.Context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
				if (manager == null)
				{
					return NetworkAccess.Unknown;
				}
				Network network = manager.ActiveNetwork;
				// With no active network, capabilities stays null, which gives None.
				NetworkCapabilities capabilities = network == null ? null : manager.GetNetworkCapabilities(network);
				if (capabilities != null && capabilities.HasCapability(NetCapability.Internet))
				{
					return NetworkAccess.Internet;
				}
				return NetworkAccess.None;
			}
		}
	}
}
