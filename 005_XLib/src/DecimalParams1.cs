namespace XLib
{
	/// <summary>
	/// Parameters for formatting numbers to 1dp.
	/// </summary>
	public class DecimalParams1 : IDecimalParams
	{
		public int Places { get { return 1; } }
		/// <summary>
		/// PlacesMult is 10 raised to Places, so 1.25 scaled by 10 gives 12.5 before any rounding.
		/// </summary>
		public int PlacesMult { get { return 10; } }
		public string NumberFormat { get { return "N1"; } }
		public string CurrencyFormat { get { return "C1"; } }
	}
}
