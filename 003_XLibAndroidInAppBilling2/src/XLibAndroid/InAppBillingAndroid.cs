/*
 * Exposes one static entry point that hands the given activity straight to
 * GoogleInAppBilling2Updated.Initialise and does nothing else.
 */
using System;
using Android.Content;
using Android.App;
using Android.Util;
using Android.Widget;
using Java.IO;
using Java.Lang;
using XLibAndroidInAppBilling3;
using Object = Java.Lang.Object;

namespace XLibAndroid
{
    public static class InAppBillingAndroid
    {
        public static void Initialise(Activity activity)
        {
            GoogleInAppBilling2Updated.Initialise(activity);
        }
    }
}
