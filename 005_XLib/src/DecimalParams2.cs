namespace XLib
{
	/// <summary>
	/// Parameters for formatting numbers to 2dp.
	/// </summary>
	public class DecimalParams2 : IDecimalParams
	{
		public int Places { get { return 2; } }
		/// <summary>
		/// PlacesMult is 10 raised to Places, so 1.235 scaled by 100 gives 123.5.
		/// </summary>
		public int PlacesMult { get { return 100; } }
		public string NumberFormat { get { return "N2"; } }
		public string CurrencyFormat { get { return "C2"; } }
	}
}
