/*
 * Enumerations shared by the drawing code: directions, image formats, line caps and line joins.
 */
namespace XLib.Drawing
{
	public enum XDirection4Way
	{
		None = 0,
		Top = 1,
		Right = 2,
		Bottom = 3,
		Left = 4,

		/// <summary>
		/// The aliases share values, so Up equals Top when compared.
		/// </summary>
		Up = Top,
		Down = Bottom,

		North = Top,
		East = Right,
		South = Bottom,
		West = Left,
	}

	public enum XImageFormat
	{
		Unknown,
		Jpeg,
		Png,
		Ico,
	}

	public enum XLineCap
	{
		Flat,
		Square,
		Round,
	}

	public enum XLineJoin
	{
		Mitre,
		Bevel,
		Round,
	}
}
