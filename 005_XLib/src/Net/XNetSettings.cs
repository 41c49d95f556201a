using System.Net;

namespace XLib.Net
{
	/// <summary>
	/// Where XLib.Net's web server and peer discovery reach. While LocalAddress is set (127.0.0.1 by
	/// default, so runs and tests stay on this machine) the web server listens on it, reports it as
	/// its address, and discovery asks it instead of broadcasting. Set it to null to use the
	/// device's network address and the local network broadcast.
	/// </summary>
	public static class XNetSettings
	{
		public static IPAddress? LocalAddress { get; set; } = IPAddress.Loopback;
	}
}
