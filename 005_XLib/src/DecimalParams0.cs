namespace XLib
{
	/// <summary>
	/// Parameters for formatting numbers with zero decimal places.
	/// </summary>
	public class DecimalParams0 : IDecimalParams
	{
		public int Places { get { return 0; } }
		/// <summary>
		/// PlacesMult is always 10 raised to Places, so with zero places scaling by it leaves the
		/// value unchanged.
		/// </summary>
		public int PlacesMult { get { return 1; } }
		public string NumberFormat { get { return "N0"; } }
		public string CurrencyFormat { get { return "C0"; } }
	}
}
