namespace BrameVan.BlindsAreUp.Views {
	/// <summary>
	/// Done here as some views are defined in Android Library so we can't access pulbic properties in a renamed version of XLib.
	/// </summary>
	public static class XViewExtensions {
		/// <summary>
		/// SetRowWeight forwards to SetRowHeight, so a row "weight" is whatever value SetRowHeight
		/// takes for that row.
		/// </summary>
		public static void SetRowWeight(this XLib.Views.XTableLayoutView thisTableLayoutView, int row, float weight) {
			thisTableLayoutView.SetRowHeight(row, weight);
		}
	}
}
