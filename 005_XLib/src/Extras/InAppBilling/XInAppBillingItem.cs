/*
 * Describes one product offered for sale, with subscription checks driven by SubscriptionPeriod.
 */
using XLib.Drawing;

namespace XLib.Extras.InAppBilling;

public class XInAppBillingItem
{
  public string ProductId;
  public string Title;
  public string Description;
  public string Price; // eg. "$2.49"

  public string SubscriptionPeriod; // eg. empty string, or maybe ""P1M" (Monthy)
  public List<SubscriptionOfferDetail> SubscriptionOfferDetails;

  public XBitmap Icon;

  public XInAppBillingItem()
  {
  }

  // Subscription checks...
  public bool IsInApp => string.IsNullOrWhiteSpace(SubscriptionPeriod);
  /// <summary>
  /// Any non-blank period marks a subscription; null, empty or whitespace means a one-off in-app
  /// product.
  /// </summary>
  public bool IsSubscription => !string.IsNullOrWhiteSpace(SubscriptionPeriod);
  /// <summary>
  /// These are exact ISO 8601 duration matches, so for "P12M" IsSubscription is true but none of
  /// the four period checks is.
  /// </summary>
  public bool IsSubscription1Month => SubscriptionPeriod == "P1M";
  public bool IsSubscription3Month => SubscriptionPeriod == "P3M";
  public bool IsSubscription6Month => SubscriptionPeriod == "P6M";
  public bool IsSubscription1Year => SubscriptionPeriod == "P1Y";

  ///////////////////////////////////////////////////////////////////////////

  public override string ToString()
  {
    // The period appears in the text only for subscriptions, e.g. "[pro] '$2.49' 'P1M' 'Pro'
    // 'Monthly'" versus "[pro] '$2.49' 'Pro' 'Monthly'".
    return IsSubscription ?
       $"[{ProductId}] '{Price}' '{SubscriptionPeriod}' '{Title}' '{Description}'" :
       $"[{ProductId}] '{Price}' '{Title}' '{Description}'";
  }
}
