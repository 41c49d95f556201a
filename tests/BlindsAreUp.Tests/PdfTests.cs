/*
 * Builds a one-page PDF with PDFsharp after XPdfSharp.InitAsync has installed XFontResolver, then
 * checks the saved bytes: the PDF header, a DejaVu font name, and a page count of one when the
 * bytes are read back.
 */
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using XLibPdfSharp;
using Xunit;

namespace BlindsAreUp.Tests;

public class PdfTests
{
    // As the league's PDF publishing does: XPdfSharp.InitAsync, then PDFsharp draws with the
    // "Arial" and "Arial Bold" fonts that XFontResolver serves.
    [Fact]
    public async Task XPdfSharpWritesOnePagePdfWithTextThroughXFontResolver()
    {
        await XPdfSharp.InitAsync();
        Assert.IsType<XFontResolver>(GlobalFontSettings.FontResolver);

        var document = new PdfDocument();
        var page = document.AddPage();
        using (var gfx = XGraphics.FromPdfPage(page))
        {
            gfx.DrawString("League standings", new XFont("Arial Bold", 16), XBrushes.Black, new XPoint(72, 72));
            gfx.DrawString("1. Alice 120 points", new XFont("Arial", 12), XBrushes.Black, new XPoint(72, 100));
        }
        using var output = new MemoryStream();
        // Passing false leaves the MemoryStream open so its bytes can be read just after.
        await document.SaveAsync(output, false);
        var bytes = output.ToArray();

        Assert.Equal("%PDF", Encoding.ASCII.GetString(bytes, 0, 4));
        // The requested faces are Arial, so finding DejaVu in the file shows that the resolver
        // supplied the fonts that were actually written.
        Assert.Contains("DejaVu", Encoding.ASCII.GetString(bytes));
        using var input = new MemoryStream(bytes);
        Assert.Equal(1, PdfReader.Open(input, PdfDocumentOpenMode.Import).PageCount);
    }
}
