using System.Drawing;
using XLib.Drawing;
namespace XLib.Views
{
    /// <summary>
    /// View draw event delegate
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="graphics">Graphics instance</param>
    /// <param name="clipRect">Clip area</param>
	public delegate void XViewDrawMethod(
        XView sender,
        XGraphics graphics,
        Rectangle clipRect
    );
}
