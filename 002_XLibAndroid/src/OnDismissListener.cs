/*
 * Wraps a delegate as a Java dialog dismiss listener; every dismissal invokes the action, and a
 * null action would throw.
 */
using System;
namespace XLibAndroid;
public class OnDismissListener : Java.Lang.Object, Android.Content.IDialogInterfaceOnDismissListener
{
	private readonly Action action;
	public OnDismissListener(Action action) => this.action = action;
	public void OnDismiss(Android.Content.IDialogInterface dialog) => action.Invoke();
}
