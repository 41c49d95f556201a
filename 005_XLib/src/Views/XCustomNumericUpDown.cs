/*
 * Replaces the numeric up-down's buttons with square XCustomButton instances whose font is a tenth
 * larger and whose bottom padding is deeper.
 */
namespace XLib.Views
{
	public class XCustomNumericUpDown : XNumericUpDown
	{
		public XCustomNumericUpDown()
		{
		}
		public XCustomNumericUpDown(string name)
			: base(name)
		{
		}

		protected override XView NewButton(string label, string help)
		{
			XCustomButton button = new XCustomButton(label, help);
			button.FontSize *= 1.1F;
			button.SquareButton = true;
			button.Padding = new XLib.Drawing.XThickness(6, 4, 6, 8);
			return button;
		}
	}
}
