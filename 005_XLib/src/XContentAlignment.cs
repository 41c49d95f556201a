namespace XLib;

/// <summary>
/// Specifies the alignment values that are used by XContent derived
/// classes.
/// </summary>
public struct XContentAlignment
{
    public readonly XAlignment HorizontalAlignment;
    public readonly XAlignment VerticalAlignment;

    /// <summary>
    /// Horizontal comes first, so TopCenter is (Center, Start): centered across, at the start
    /// vertically.
    /// </summary>
    public XContentAlignment(XAlignment horiz, XAlignment vert)
    {
        HorizontalAlignment = horiz;
        VerticalAlignment = vert;
    }

    /// <summary>
    /// Horizontal first, then vertical, separated by a slash.
    /// </summary>
    public override string ToString() => $"{HorizontalAlignment}/{VerticalAlignment}";

    /// <summary>
    /// Compares this object to the specified object to determine if they are
    /// equivalent.
    /// </summary>
    public override bool Equals(object? obj) => (obj is XContentAlignment align) && (this == align);

    /// <summary>
    /// Equal alignments give equal hashes. Distinct pairs hash apart only while each XAlignment
    /// value lies from 0 to 9.
    /// </summary>
    public override int GetHashCode() => (int)HorizontalAlignment + (10 * (int)VerticalAlignment);

    /// <summary>
    /// Compares both axes; Equals uses this, so the two always agree.
    /// </summary>
    public static bool operator ==(XContentAlignment val1, XContentAlignment val2) =>
        (val1.HorizontalAlignment == val2.HorizontalAlignment) &&
        (val1.VerticalAlignment == val2.VerticalAlignment);

    public static bool operator !=(XContentAlignment val1, XContentAlignment val2) =>
        !(val1 == val2);

    /// <summary>
    /// Represents an alignment value of default.
    /// </summary>
    public static readonly XContentAlignment Default = new(XAlignment.Default, XAlignment.Default);

    /// <summary>
    /// Represents an alignment value that fills up the content area.
    /// </summary>
    public static readonly XContentAlignment Fill = new(XAlignment.Fill, XAlignment.Fill);
    /// <summary>
    /// Same pair as MiddleCenter, so the two compare equal.
    /// </summary>
    public static readonly XContentAlignment Center = new(XAlignment.Center, XAlignment.Center);

    /// <summary>
    /// Represents a vertical alignment that is top-aligned with the
    /// content. Also represents a horizontal alignment that is left-aligned
    /// with the content.
    /// </summary>
    public static readonly XContentAlignment TopLeft = new(XAlignment.Start, XAlignment.Start);
    public static readonly XContentAlignment TopCenter = new(XAlignment.Center, XAlignment.Start);
    public static readonly XContentAlignment TopRight = new(XAlignment.End, XAlignment.Start);
    public static readonly XContentAlignment MiddleLeft = new(XAlignment.Start, XAlignment.Center);
    public static readonly XContentAlignment MiddleCenter = new(XAlignment.Center, XAlignment.Center);
    public static readonly XContentAlignment MiddleRight = new(XAlignment.End, XAlignment.Center);
    public static readonly XContentAlignment BottomLeft = new(XAlignment.Start, XAlignment.End);
    public static readonly XContentAlignment BottomCenter = new(XAlignment.Center, XAlignment.End);

    /// <summary>
    /// Represents a vertical alignment that is bottom-aligned with the
    /// content. Also represents a horizontal alignment that is right-aligned
    /// with the content.
    /// </summary>
    public static readonly XContentAlignment BottomRight = new(XAlignment.End, XAlignment.End);
}
