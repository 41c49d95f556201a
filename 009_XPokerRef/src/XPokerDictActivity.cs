using Android.App;
using Android.OS;
using XLib;
using XLibAndroid;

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
            XPlatform.Application = new XPokerDictApplication();
        }
    }
}
