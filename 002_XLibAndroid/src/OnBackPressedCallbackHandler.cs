/*
 * Back-press callback created enabled through base(true), so it intercepts back presses and runs
 * the given action.
 */
using System;
namespace XLibAndroid;
public class OnBackPressedCallbackHandler : AndroidX.Activity.OnBackPressedCallback
{
	private Action? _action;
	public OnBackPressedCallbackHandler(Action? action) : base(true) => _action = action;
	public override void HandleOnBackPressed() => _action?.Invoke();
}
