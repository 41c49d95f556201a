namespace XLib
{
	/// <summary>
	/// Conversion constants shared by the platforms.
	/// </summary>
	public static class XConvert
	{
		/// <summary>
		/// ISO 8601 period of one month, as a store reports a monthly subscription's period (see XInAppBillingItem.SubscriptionPeriod).
		/// </summary>
		public const string PeriodUnitsISO8601_1Month = "P1M";
	}
}
