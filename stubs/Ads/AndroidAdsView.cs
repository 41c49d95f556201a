// Stand-in for the AdMob banner view (XLibAndroid.Extras.Ads.AndroidAdsView): registered as the
// native view of XLib's XAdsView; it shows no ads and takes no room.
using Android.App;
using XLib.Extras.Ads;

namespace XLibAndroid.Extras.Ads
{
	public class AndroidAdsView : NativeAdsViewStub
	{
		public AndroidAdsView(XAdsView view) : base(view)
		{
		}

		/// <summary>
		/// Every XAdsView made from now on gets an AndroidAdsView.
		/// </summary>
		public static void RegisterViewType(Activity activity)
		{
			XAdsView.CreateAdsViewMethod = view => new AndroidAdsView(view);
		}
	}
}
