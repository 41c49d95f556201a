/*
 * Runs one shared action when a network becomes available, unavailable or lost; the action gets no
 * details, so it must re-check connectivity itself.
 */
using System;
namespace XLibAndroid;
public class NetworkCallbackHandler : Android.Net.ConnectivityManager.NetworkCallback
{
	private Action? _action;
	public NetworkCallbackHandler(Action? action) => _action = action;
	public override void OnAvailable(Android.Net.Network network)
	{
		base.OnAvailable(network);
		_action?.Invoke();
	}
	public override void OnUnavailable()
	{
		base.OnUnavailable();
		_action?.Invoke();
	}
	public override void OnLost(Android.Net.Network network)
	{
		base.OnLost(network);
		_action?.Invoke();
	}
}
