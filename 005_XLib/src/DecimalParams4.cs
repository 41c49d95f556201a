namespace XLib
{
	/// <summary>
	/// Parameters for formatting numbers to 4dp.
	/// </summary>
	public class DecimalParams4 : IDecimalParams
	{
		public int Places { get { return 4; } }
		/// <summary>
		/// PlacesMult is 10 raised to Places, so 0.12345 scaled by 10000 gives 1234.5.
		/// </summary>
		public int PlacesMult { get { return 10000; } }
		public string NumberFormat { get { return "N4"; } }
		public string CurrencyFormat { get { return "C4"; } }
	}
}
