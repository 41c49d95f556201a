/*
 * Supplies PdfSharp with font data from two embedded TrueType files, which the constructor loads
 * into memory and keys by face name. ResolveTypeface always returns one of those two keys. GetFont
 * returns the stored bytes, or the regular face's bytes for an unknown name.
 */
using XLib;
using PdfSharp.Fonts;

namespace XLibPdfSharp
{
    public class XFontResolver : IFontResolver
    {
        private Dictionary<string, byte[]> _fontBytes = [];

        public XFontResolver()
        {
            InitFont("Arial", "DejaVuSans.ttf");
            InitFont("Arial Bold", "DejaVuSans-Bold.ttf");
        }

        public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
        {
            // Every family maps to one of two faces and italic is never simulated, so any
            // requested font renders with the embedded DejaVu Sans files.
            return new FontResolverInfo(bold ? "Arial Bold" : "Arial", false, false);
        }

        public byte[] GetFont(string faceName)
        {
            if (!_fontBytes.TryGetValue(faceName, out var result))
                _fontBytes.TryGetValue("Arial", out result);

            // Null only if the regular face itself was never stored.
            return result!;
        }

        private void InitFont(string name, string resourceName)
        {
            byte[] bytes;

            using (var resourceStream = XResourceUtils.GetEmbeddedResourceStream(GetType().Assembly, resourceName))
            {
                using (MemoryStream ms = new())
                {
                    resourceStream.CopyTo(ms);
                    bytes = ms.ToArray();
                }
            }

            // Indexer assignment lets a repeated name replace its earlier bytes instead of
            // throwing.
            _fontBytes[name] = bytes;
        }
    }
}
