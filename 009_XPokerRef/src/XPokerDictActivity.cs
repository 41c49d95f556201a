/*
 * On creation, runs the base setup, registers the Android ads view, then installs
 * XPokerDictApplication as XPlatform's application.
 */
using Android.App;
using Android.OS;
using XLib;
using XLibAndroid;
using XLibAndroid.Extras.Ads;

namespace XPokerRef
{
    /// <summary>
    /// Starts the Poker Dictionary app on Android.
    /// </summary>
    [Activity(Label = "Poker Dictionary")]
    public class XPokerDictActivity : BaseActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // From here on, each new XAdsView gets an AndroidAdsView.
            AndroidAdsView.RegisterViewType(this);
            XPlatform.Application = new XPokerDictApplication();
        }
    }
}
