using Android.App;
using Android.Content;
using Android.Content.PM;
using static XLibAndroidAdMob.Services.AdsConsent.AndroidAdsConsent;
using Android.OS;
using BrameVan.BlindsAreUp;
using XLib;
using XLib.Extras.InAppBilling;
using XLibAndroid;
using XLibAndroid.Extras.Ads;
using XLibAndroid.Native;

namespace BlindsAreUp.Android
{
    /// <summary>
    /// Main activity for Android app with window settings and app initialization
    /// </summary>
    [Activity(Label = "Blinds Are Up! Poker Timer"
        , MainLauncher = false
        , Icon = "@drawable/icon"
        , Theme = "@style/AppTheme.NoActionBar"
        , ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation
        , LaunchMode = LaunchMode.SingleTask)
    ]
    public class MainActivity : BaseActivity
    {

        #region Constructor
        /// <summary>
        /// Static constructor
        /// </summary>
        static MainActivity()
        {
            // register the ads consent service
            RegisterService();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MainActivity()
        {
            // apps are configured to ignore font scaling (this preserves layout as designed)
            AndroidViews.FontScalingMode = AndroidViews.FontScalingModes.ScreenWidthOf25Lines;
        }
        #endregion


        #region Overrides

        /// <summary>
        /// Register/initialise static services and registries while we have our root context
        /// Called when the activity is starting
        /// </summary>
        protected override void OnCreate(Bundle? bundle)
        {
            // The app object is created last, after ad views and billing are registered. Rotation
            // and screen-size changes are declared as handled, so they do not recreate the
            // activity or rebuild the app here.
            base.OnCreate(bundle);

            // Register views capable of showing ads with the view handler
            AndroidAdsView.RegisterViewType(this);

            // initialise in-app billing
            InAppBillingAndroid.Initialise(this);

            // create and initialise the app once we have a reference to the main window        
            XPlatform.Application = new RalleDexApp(false);
        }

        /// <summary>
        /// Called when the activity will start interacting with the user
        /// </summary>
        protected override void OnResume()
        {
            // Billing is retried only while its status is still Uninitialised, so an initialisation already
            // under way or finished from OnCreate is not repeated.
            base.OnResume();

            // initialise in-app billing if not already done
            if (XInAppBilling.IabStatus == XInAppBillingStatus.Uninitialised)
                InAppBillingAndroid.Initialise(this);
        }

        #endregion
    }


    /// <summary>
    /// Splash activity which launches main activity with any passed parameters
    /// </summary>
    [Activity(Theme = "@style/AppTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : AndroidX.AppCompat.App.AppCompatActivity
    {

        /// <summary>
        /// Launches real user interface and passes over any parameters
        /// Called when the activity will start interacting with the user
        /// </summary>
        protected override void OnResume()
        {
            // Runs on every resume, not just creation. MainActivity is SingleTask, so repeated
            // starts reuse the running instance rather than stacking copies. Only a string "args"
            // extra is forwarded; a missing or non-string value is skipped, and a null Intent is
            // tolerated.
            base.OnResume();

            //start main activity
            var intent = new Intent(global::Android.App.Application.Context, typeof(MainActivity));

            //pass any parameters through
            if (Intent?.GetStringExtra("args") is string args) 
                intent.PutExtra("args", args);

            //fly until we hit the ground
            StartActivity(intent);
        }

        /// <summary>
        /// Called when the activity has detected the user's press of the back key
        /// </summary>
        public override void OnBackPressed()
        {
            // Ignoring back keeps the user from leaving before the timer opens. NoHistory drops
            // the splash from the back stack once the main activity shows, so back from there
            // never returns here.
            ; // prevent user from backing out of this
        }

    }
}
