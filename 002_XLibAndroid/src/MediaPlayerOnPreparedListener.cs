/*
 * Adapts a .NET delegate into a Java prepared-listener; null players are ignored and exceptions
 * thrown by the action are swallowed.
 */
using System;
namespace XLibAndroid;
public class MediaPlayerOnPreparedListener : Java.Lang.Object, Android.Media.MediaPlayer.IOnPreparedListener
{
	private Action<Android.Media.MediaPlayer>? _action;
	public MediaPlayerOnPreparedListener(Action<Android.Media.MediaPlayer>? action) => _action = action;
	public void OnPrepared(Android.Media.MediaPlayer? mediaPlayer)
	{
		if (mediaPlayer is null) return;
		try { _action!(mediaPlayer); } catch { }
	}
}
