/*
 * Audio-focus listener that accepts every focus change and does nothing with it.
 */
using System;
namespace XLibAndroid;
public class OnAudioFocusChangeListener : Java.Lang.Object, Android.Media.AudioManager.IOnAudioFocusChangeListener
{
	public void OnAudioFocusChange(Android.Media.AudioFocus focusChange) { }
}
