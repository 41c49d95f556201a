/*
 * Renders a QRCodeData module grid into a square XBitmap, with one pixelsPerModule-sized square
 * per module. It can crop the quiet zone and overlay a centered icon. GetGraphic paints a light
 * background and works out the icon box. It then fills every module square dark or light and draws
 * the icon last, so the icon covers the modules beneath it.
 */
using System.Drawing;

namespace XLib.Drawing.QRCoder;

public class QRCode : AbstractQRCode, IDisposable
{
   public QRCode(QRCodeData data) : base(data)
   {

   }

   public XBitmap GetGraphic(int pixelsPerModule, Color darkColor,
      Color lightColor,
      XBitmap icon = null, int iconSizePercent = 15, int iconBorderWidth = 6,
      bool drawQuietZones = true)
   {
      // With quiet zones kept, the side is the full module count times pixelsPerModule. Without
      // them, 8 modules (4 per edge) are cut, so 29 modules at 10 px give 290 or 210.
      int size = (QrCodeData.ModuleMatrix.Count - (drawQuietZones ? 0 : 8)) *
                 pixelsPerModule;
      int     offset = (drawQuietZones ? 0 : 4 * pixelsPerModule);
      XBitmap bitmap = XBitmap.NewBitmap(size, size);

      using (XGraphics graphics = bitmap.GetGraphics())
      {
         var lightBrush = new XSolidBrush(lightColor);
         var darkBrush  = new XSolidBrush(darkColor);

         graphics.FillRectangle(lightColor, new Rectangle(0, 0, size, size));
         // The icon is drawn only when it is non-null and the percent is in 1..100. Its width is
         // that percent of the bitmap width, and its height keeps the icon's aspect ratio: 15% of
         // 290 gives 43.5, and a 100x50 icon then gets 21.75.
         bool drawIcon = icon != null && iconSizePercent > 0 &&
                         iconSizePercent <= 100;
         float iconWidth  = 0f;
         float iconHeight = 0f;
         float x = 0f;
         float y = 0f;

         if (drawIcon)
         {
            iconWidth  = iconSizePercent * bitmap.Width / 100f;
            iconHeight = drawIcon ? iconWidth * icon.Height / icon.Width : 0f;
            x    = (bitmap.Width  - iconWidth) / 2f;
            y    = (bitmap.Height - iconHeight) / 2f;

            RectangleF rect = new RectangleF(x - iconBorderWidth,
               y - iconBorderWidth, iconWidth + iconBorderWidth * 2,
               iconHeight + iconBorderWidth * 2);

            CreateRoundedRectanglePath(rect, iconBorderWidth * 2);
         }

         for (int j = 0; j < size + offset; j += pixelsPerModule)
         {
            for (int k = 0; k < size + offset; k += pixelsPerModule)
            {
               // (k + pixelsPerModule) / pixelsPerModule - 1 equals k / pixelsPerModule, so k
               // picks the row and j the column. With quiet zones off, every square is drawn
               // offset pixels up and left, so module 4 lands at pixel 0.
               if (QrCodeData.ModuleMatrix[(k + pixelsPerModule) /
                      pixelsPerModule - 1][(j + pixelsPerModule) /
                      pixelsPerModule - 1])
               {
                  Rectangle rect = new Rectangle(j - offset, k - offset,
                     pixelsPerModule, pixelsPerModule);

                  graphics.FillRectangle(darkBrush, rect);
               }
               else
               {
                  graphics.FillRectangle(lightBrush,
                     new Rectangle(j - offset, k - offset, pixelsPerModule,
                        pixelsPerModule));
               }
            }
         }

         if (drawIcon)
         {
            RectangleF destRect = new RectangleF(x, y, iconWidth, iconHeight);

            graphics.DrawImage(icon, destRect.ToRectangle(stay_inside: true));
         }
      }

      return bitmap;
   }

   internal XGraphicsPath CreateRoundedRectanglePath(RectangleF r, int d)
   {
      return XGraphicsPath.RoundedRectanglePath(
         r.ToRectangle(stay_inside: true), d);
   }
}
