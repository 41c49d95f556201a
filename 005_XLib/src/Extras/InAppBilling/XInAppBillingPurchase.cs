/*
 * Records one purchase as the billing layer reports it, including the pending and verified flags
 * that XInAppBilling.IsPurchased checks.
 */
namespace XLib.Extras.InAppBilling;

public class XInAppBillingPurchase
{
  public string ProductId;
  public string OrderId;
  public DateTime PurchaseTimeUtc;
  public string PurchaseData;
  /// <summary>
  /// A pending purchase is listed, but IsPurchased does not count it until this becomes false.
  /// </summary>
  public bool IsPending;
  public bool IsAutoRenewing;

  // Set to false if signature verification fails
  public bool IsVerified = true;

  ///////////////////////////////////////////////////////////////////////////

  public XInAppBillingPurchase()
  {
    // DateTime.MinValue marks a purchase time that was never set.
    PurchaseTimeUtc = DateTime.MinValue;
  }

  ///////////////////////////////////////////////////////////////////////////

  public override string ToString()
  {
    return $"[{ProductId}] IsPending={IsPending}, IsVerified={IsVerified}, IsAutoRenewing={IsAutoRenewing}, PurchaseTimeUtc={PurchaseTimeUtc}, PurchaseData={PurchaseData}";
  }
}
