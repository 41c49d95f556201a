/*
 * Carries the details of one subscription offer and its pricing phases as plain data objects that
 * are filled in from billing results.
 */
namespace XLib.Extras.InAppBilling
{
  /// <summary>
  /// PricingPhases is the only property here that can be read back; the other four only store into
  /// their private fields.
  /// </summary>
  public class SubscriptionOfferDetail
  {
    public string BasePlanId { set => _basePlanId = value; }
    public string OfferId { set => _offerId = value; }
    public List<string> OfferTags { set => _offerTags = value; }
    public string OfferToken { set => _offerToken = value; }
    public List<PricingPhase> PricingPhases { get; set; }

    private string _basePlanId;
    private string _offerId;
    private List<string> _offerTags;
    private string _offerToken;
  }

  /// <summary>
  /// One pricing phase of an offer. BillingPeriod and FormattedPrice can be read, while cycle
  /// count, price in micros, currency code and recurrence mode can only be set.
  /// </summary>
  public class PricingPhase
  {
    public int BillingCycleCount { set => _billingCycleCount = value; }
    public string BillingPeriod { get; set; }
    public string FormattedPrice { get; set; }
    /// <summary>
    /// Price in millionths of a currency unit, so 2,490,000 stands for 2.49.
    /// </summary>
    public long PriceAmountMicros { set => _priceAmountMicros = value; }
    public string PriceCurrencyCode { set => _priceCurrencyCode = value; }
    public int RecurrenceMode { set => _recurrenceMode = value; }

    private int _billingCycleCount;
    private long _priceAmountMicros;
    private string _priceCurrencyCode;
    private int _recurrenceMode;
  }
}
