/*
 * Holds the module grid a QR renderer draws and, on Dispose, disposes and nulls it.
 */
using System.Diagnostics.CodeAnalysis;

namespace XLib.Drawing.QRCoder;

public abstract class AbstractQRCode
{
   protected QRCodeData QrCodeData { get; set; }

   protected AbstractQRCode(QRCodeData data)
   {
      QrCodeData = data;
   }

   public void Dispose()
   {
      QrCodeData?.Dispose();
      QrCodeData = null;
   }
}
