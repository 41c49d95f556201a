/*
 * Reads and sets Android screen orientation as XOrientation. Reading uses the application
 * resources' configuration; changing needs the native application context to be an Activity, and
 * any failure is only logged.
 */
using Android.Content.Res;
using System;
using System.Diagnostics.CodeAnalysis;
using XLib;
using XLib.Services.DeviceOrientation;
using XLib.Views;

namespace XLibAndroidServices.Services.DeviceOrientation
{
    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]
    public class DeviceOrientationAndroid : IDeviceOrientation
    {
        /// <summary>
        /// Anything but Landscape, including an undefined orientation or missing resources or
        /// configuration, reports Vertical.
        /// </summary>
        public XOrientation CurrentOrientation =>
            (Android.App.Application.Context.Resources?.Configuration?.Orientation == Orientation.Landscape) ? XOrientation.Horizontal : XOrientation.Vertical;

        public void ChangeOrientation(XOrientation orientation)
        {
            try
            {
                // Only an Activity can request an orientation, so any other context is logged and
                // ignored.
                if (XPlatform.Native.ApplicationContext is not Android.App.Activity activity)
                {
                    XLog.Error("DeviceOrientationAndroid: Failed to get current activity");
                    return;
                }

                if (orientation == XOrientation.Horizontal)
                {
                    activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
                }
                else
                {
                    // Every value other than Horizontal requests portrait.
                    activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so callers never see a failure.
                XLog.Error(ex);
                return;
            }
        }
    }
}
