/*
 * Turns plain text into a QR code bitmap in one call. A QRCodeGenerator encodes the text into QR
 * code data, the data is wrapped in a QRCode, and that QRCode renders the bitmap.
 */
using System.Drawing;
using QRCoder;
using XLib.Drawing.QRCoder.Exceptions;

namespace XLib.Drawing.QRCoder
{
    public static class QRCodeHelper
    {
        /// <summary>
        /// A requestedVersion of -1 leaves the symbol version to the generator. The last four
        /// parameters go unchanged to the rendering call.
        /// </summary>
        public static XBitmap GetQRCode(string plainText, int pixelsPerModule, Color darkColor, Color lightColor, 
            QRCodeGenerator.ECCLevel eccLevel, 
            bool forceUtf8 = false, bool utf8BOM = false, 
            QRCodeGenerator.EciMode eciMode = QRCodeGenerator.EciMode.Default, int requestedVersion = -1, 
            XBitmap icon = null, int iconSizePercent = 15, int iconBorderWidth = 6, bool drawQuietZones = true)
        {
            using (var qrGenerator = new QRCodeGenerator())
            {
                using (var qrCodeData = qrGenerator.CreateQrCode(plainText, eccLevel, forceUtf8, utf8BOM, eciMode, requestedVersion))
                {
                    using (var qrCode = new QRCode(new QRCodeData(qrCodeData)))
                    {
                        // The using blocks dispose the generator, the data and the QRCode after
                        // this returns. The caller owns the returned bitmap.
                        return qrCode.GetGraphic(pixelsPerModule, darkColor, lightColor, icon, iconSizePercent, iconBorderWidth, drawQuietZones);
                    }
                }
            }
        }
    }
}
