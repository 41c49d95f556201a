using System.Text;

namespace XLib.IO
{
  /// <summary>
  /// Helper for XML serialising a string because StringWriter will barf due to defaulting
  /// to Encoding.UTF16 as the encoding used in the XML definition.
  /// See: https://stackoverflow.com/questions/6916091/xmlserializer-and-encoding-problems
  /// </summary>
  public class XStringWriterUTF8 : StringWriter
  {
    /// <summary>
    /// XmlWriter reads this property for the declaration, so it writes encoding="utf-8" instead of
    /// utf-16.
    /// </summary>
    public override Encoding Encoding => Encoding.UTF8;

    public XStringWriterUTF8(StringBuilder builder) : base(builder)
    {
    }
  }
}
