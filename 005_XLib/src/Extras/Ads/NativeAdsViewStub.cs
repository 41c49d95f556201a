/*
 * Gives an XAdsView an INativeAdsView whose two ad calls do nothing and return at once.
 */
using XLib.Native.Views;

namespace XLib.Extras.Ads;

public class NativeAdsViewStub : NativeViewStub, INativeAdsView
{
  public NativeAdsViewStub(XAdsView view) : base(view)
  {
  }

  public void InitAds()
  {
  }

  public void CanBeginLoadingAds()
  {
  }
}
