// Stand-in for Google Play Billing's Purchase, PurchaseHistoryRecord and PurchaseState
// (Android.BillingClient.Api). Like the real ones, a record is made from its purchase JSON and
// signature, and reads its values from that JSON.
using System.Text.Json;

namespace Android.BillingClient.Api
{
    public enum PurchaseState
    {
        Unspecified = 0,
        Purchased = 1,
        Pending = 2,
    }

    public class PurchaseHistoryRecord : Java.Lang.Object
    {
        protected readonly JsonElement _json;

        public PurchaseHistoryRecord(string jsonPurchaseInfo, string signature)
        {
            OriginalJson = jsonPurchaseInfo;
            Signature = signature;
            using (var document = JsonDocument.Parse(jsonPurchaseInfo))
                _json = document.RootElement.Clone();
        }

        public string OriginalJson { get; }
        public string Signature { get; }

        public string? DeveloperPayload => GetString("developerPayload");
        public long PurchaseTime => _json.TryGetProperty("purchaseTime", out var value) ? value.GetInt64() : 0;
        public string? PurchaseToken => GetString("token") ?? GetString("purchaseToken");

        public IList<string> Products
        {
            get
            {
                if (_json.TryGetProperty("productIds", out var productIds))
                    return productIds.EnumerateArray().Select(x => x.GetString()!).ToList();
                var productId = GetString("productId");
                return productId == null ? new List<string>() : new List<string> { productId };
            }
        }

        protected string? GetString(string name)
        {
            return _json.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        protected bool GetBool(string name)
        {
            return _json.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.True;
        }
    }

    public class Purchase : PurchaseHistoryRecord
    {
        public Purchase(string jsonPurchaseInfo, string signature)
            : base(jsonPurchaseInfo, signature)
        {
        }

        public string? OrderId => GetString("orderId");
        /// <summary>
        /// A missing "acknowledged" reads as false here, unlike Play Billing's Purchase, which
        /// reads it as true.
        /// </summary>
        public bool IsAcknowledged => GetBool("acknowledged");
        public bool IsAutoRenewing => GetBool("autoRenewing");

        // As Play's JSON has it: 4 is pending, anything else purchased.
        public PurchaseState PurchaseState =>
            _json.TryGetProperty("purchaseState", out var value) && value.GetInt32() == 4 ? PurchaseState.Pending : PurchaseState.Purchased;
    }
}
