namespace XLib;

using System.Linq;

/// <summary>
/// XDecimal<DecimalParams> is a decimal represented as an int64 and a decimal
/// conversion.
/// </summary>
/// <typeparam name="DecimalParams">A class that implements
/// IDecimalParams.</typeparam>
/// <example>
/// <code>
/// XDecimal<AudioVolumeDecimal> xVol = 0.5;
/// if (xVol > 0.5)
///    volResult = xVol.ToString();
/// </code>
/// </example>
public readonly struct XDecimal<DecimalParams> :
    System.IComparable,
    System.IComparable<XDecimal<DecimalParams>>,
    System.IEquatable<XDecimal<DecimalParams>>,
    System.IFormattable
    where DecimalParams : IDecimalParams, new()
{
    /// <summary>
    /// Widened to long before scaling, so int inputs never overflow the multiply.
    /// </summary>
    public static XDecimal<DecimalParams> From(int i) => FromInternalValue((long)i * Params.PlacesMult);
    public static XDecimal<DecimalParams> From(double d) => new(d);

    /// <summary>
    /// Default with value of zero.
    /// </summary>
    public XDecimal()
    {
        m_value = 0;
    }

    /// <summary>
    /// Convert from double.
    /// </summary>
    /// <param name="value"></param>
    public XDecimal(double value)
    {
        // Rounded to scale away from zero. With PlacesMult 100, 0.125 becomes 12.5, then 13, and
        // reads back as 0.13; -0.125 becomes -13.
        m_value = (long)System.Math.Round(value * Params.PlacesMult, System.MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Create from internal representation (ie: pre multipled).
    /// </summary>
    /// <param name="value"></param>
    private XDecimal(long value)
    {
        m_value = value;
    }

    /// <summary>
    /// Create from internal representation.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static XDecimal<DecimalParams> FromInternalValue(long value)
    {
        return new(value);
    }

    /// <summary>
    /// Convert to double, rounding to place.
    /// </summary>
    public double Value =>
        System.Math.Round((double)m_value / Params.PlacesMult, Params.Places, System.MidpointRounding.AwayFromZero);

    /// <summary>
    /// True if decimal value has a fraction.
    /// </summary>
    public bool HasFraction => m_value % Params.PlacesMult != 0;

    /// <summary>
    /// Get just the fractional part.
    /// </summary>
    public XDecimal<DecimalParams> Fraction =>
        FromInternalValue(m_value % Params.PlacesMult);

    /// <summary>
    /// Get just the integer part.
    /// </summary>
    public XDecimal<DecimalParams> Integer =>
        FromInternalValue(m_value - (m_value % Params.PlacesMult));

    /// <summary>
    /// Convert from inetger.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static implicit operator XDecimal<DecimalParams>(int value) =>
        FromInternalValue((long)value * Params.PlacesMult);

    /// <summary>
    /// Convert form 64 bit integer.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static implicit operator XDecimal<DecimalParams>(long value) =>
        FromInternalValue(value * Params.PlacesMult);

    /// <summary>
    /// Convert from double.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static implicit operator XDecimal<DecimalParams>(double value) =>
        new(value);

    /// <summary>
    /// Convert to double.
    /// </summary>
    /// <value></value>
    public static implicit operator double(XDecimal<DecimalParams> d) => d.Value;

    /// <summary>
    /// Mixes both halves of the 64-bit value. Equal values always hash equal, as Equals requires.
    /// </summary>
    public override int GetHashCode() => unchecked((int)m_value ^ (int)(m_value >> 32));

    public int CompareTo(object? obj)
    {
        // Null sorts before every value; any other type throws, as IComparable expects.
        if (obj is null)
            return 1;

        if (obj is XDecimal<DecimalParams> dec2)
        {
            long v2 = dec2.m_value;
            if (m_value < v2)
                return -1;
            if (m_value > v2)
                return 1;
            return 0;
        }
        throw new System.ArgumentException("Must be XDecimal");
    }
    public int CompareTo(XDecimal<DecimalParams> other)
    {
        if (m_value < other.m_value)
            return -1;
        if (m_value > other.m_value)
            return 1;
        return 0;
    }

    public override bool Equals(object? o)
    {
        if (o is not XDecimal<DecimalParams>)
            return false;
        return m_value == ((XDecimal<DecimalParams>)o).m_value;
    }

    public bool Equals(XDecimal<DecimalParams> other) => m_value == other.m_value;

    public static bool operator ==(XDecimal<DecimalParams> d1, XDecimal<DecimalParams> d2) => d1.m_value == d2.m_value;
    public static bool operator !=(XDecimal<DecimalParams> d1, XDecimal<DecimalParams> d2) => !(d1.m_value == d2.m_value);

    /// <summary>
    /// Valid only while l * PlacesMult fits in a long.
    /// </summary>
    public static bool operator ==(XDecimal<DecimalParams> d, long l) => d.m_value == l * Params.PlacesMult;
    public static bool operator !=(XDecimal<DecimalParams> d, long l) => !(d.m_value == l * Params.PlacesMult);

    /// <summary>
    /// The double is rounded to scale before comparing: with PlacesMult 100, a value of 0.12 equals
    /// 0.124.
    /// </summary>
    public static bool operator ==(XDecimal<DecimalParams> d, double db) => d.m_value == (long)System.Math.Round(db * Params.PlacesMult, System.MidpointRounding.AwayFromZero);
    public static bool operator !=(XDecimal<DecimalParams> d, double db) => !(d.m_value == (long)System.Math.Round(db * Params.PlacesMult, System.MidpointRounding.AwayFromZero));

    public static bool operator <(XDecimal<DecimalParams> d1, XDecimal<DecimalParams> d2) => d1.m_value < d2.m_value;
    public static bool operator >(XDecimal<DecimalParams> d1, XDecimal<DecimalParams> d2) => d1.m_value > d2.m_value;

    public static bool operator <(XDecimal<DecimalParams> d, long l) => d.m_value < l * Params.PlacesMult;
    public static bool operator >(XDecimal<DecimalParams> d, long l) => d.m_value > l * Params.PlacesMult;

    public static bool operator <(XDecimal<DecimalParams> d, double db) => d.m_value < (long)System.Math.Round(db * Params.PlacesMult, System.MidpointRounding.AwayFromZero);
    public static bool operator >(XDecimal<DecimalParams> d, double db) => d.m_value > (long)System.Math.Round(db * Params.PlacesMult, System.MidpointRounding.AwayFromZero);

    public static bool operator <=(XDecimal<DecimalParams> d1, XDecimal<DecimalParams> d2) => d1.m_value <= d2.m_value;
    public static bool operator >=(XDecimal<DecimalParams> d1, XDecimal<DecimalParams> d2) => d1.m_value >= d2.m_value;

    public static bool operator <=(XDecimal<DecimalParams> d, long l) => d.m_value <= l * Params.PlacesMult;
    public static bool operator >=(XDecimal<DecimalParams> d, long l) => d.m_value >= l * Params.PlacesMult;

    public static bool operator <=(XDecimal<DecimalParams> d, double db) => d.m_value <= (long)System.Math.Round(db * Params.PlacesMult, System.MidpointRounding.AwayFromZero);
    public static bool operator >=(XDecimal<DecimalParams> d, double db) => d.m_value >= (long)System.Math.Round(db * Params.PlacesMult, System.MidpointRounding.AwayFromZero);

    public static XDecimal<DecimalParams> operator +(XDecimal<DecimalParams> d1, XDecimal<DecimalParams> d2) => FromInternalValue(d1.m_value + d2.m_value);
    public static XDecimal<DecimalParams> operator -(XDecimal<DecimalParams> d1, XDecimal<DecimalParams> d2) => FromInternalValue(d1.m_value - d2.m_value);

    public static XDecimal<DecimalParams> operator +(XDecimal<DecimalParams> d, long l) => FromInternalValue(d.m_value + (l * Params.PlacesMult));
    public static XDecimal<DecimalParams> operator -(XDecimal<DecimalParams> d, long l) => FromInternalValue(d.m_value - (l * Params.PlacesMult));

    public static XDecimal<DecimalParams> operator +(XDecimal<DecimalParams> d, double db) => FromInternalValue(d.m_value + (long)System.Math.Round(db * Params.PlacesMult, System.MidpointRounding.AwayFromZero));
    public static XDecimal<DecimalParams> operator -(XDecimal<DecimalParams> d, double db) => FromInternalValue(d.m_value - (long)System.Math.Round(db * Params.PlacesMult, System.MidpointRounding.AwayFromZero));

    /// <summary>
    /// Products are doubles computed from the rounded Values, not rescaled XDecimals.
    /// </summary>
    public static double operator *(XDecimal<DecimalParams> d1, XDecimal<DecimalParams> d2) => d1.Value * d2.Value;
    public static double operator *(XDecimal<DecimalParams> d, long l) => d.Value * l;
    public static double operator *(XDecimal<DecimalParams> d, double db) => d.Value * db;

    /// <summary>
    /// Formats the rounded double with the current culture.
    /// </summary>
    public override string ToString() => Value.ToString();

    public string ToString(System.IFormatProvider? formatProvider) => Value.ToString(formatProvider);

    public string ToString(string? format) => Value.ToString(format);

    public string ToString(string? format, System.IFormatProvider? formatProvider) => Value.ToString(format, formatProvider);

    /// <summary>
    /// Converts to a string using the invariant formatProvider.
    /// </summary>
    /// <returns></returns>
    public string ToInvariantString() => ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Whole values use N0 and show no fraction digits unless forceFraction is set.
    /// </summary>
    public string ToFormattedString(bool forceFraction = false) =>
        (forceFraction || HasFraction) ? Value.ToString(Params.NumberFormat) : Value.ToString("N0");

    /// <summary>
    /// Converts to a string using the Params.CurrencyFormat format. Reverts to
    /// the "C0" format if we don't have a fraction.
    /// </summary>
    /// <param name="forceFraction"></param>
    /// <returns></returns>
    public string ToCurrencyString(bool forceFraction = false) =>
        (forceFraction || HasFraction) ? Value.ToString(Params.CurrencyFormat) : Value.ToString("C0");

    /// <summary>
    /// Try converting a string back to a XDecimal
    /// </summary>
    /// <param name="value"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    public static bool TryParse(string? value, out XDecimal<DecimalParams> result) =>
        TryParse(value, null, out result);

    /// <summary>
    /// Try converting a string back to a XDecimal using the specified
    /// IFormatProvider or using the current culture, or the invariant
    /// culture.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="formatProvider"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    public static bool TryParse(string? value, System.IFormatProvider? formatProvider, out XDecimal<DecimalParams> result)
    {
        // Tried in order: given provider, then current culture, then invariant. A string valid in
        // more than one is read by the first that accepts it.
        if (formatProvider is not null && double.TryParse(value, formatProvider, out double dbl))
        {
            result = new(dbl);
            return true;
        }

        if(double.TryParse(value, out dbl))
        {
            result = new(dbl);
            return true;
        }

        if (double.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out dbl))
        {
            result = new(dbl);
            return true;
        }

        // Null, empty or unparseable input yields zero and false.
        result = new();
        return false;
    }

    /// <summary>
    /// Converts a comma seperated string into an array of XDecimals. Strings
    /// are assumed to be serialized using the Invariant culture.
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    public static XDecimal<DecimalParams>[]? ArrayFromInvariantString(string? val) =>
        ListFromInvariantString(val)?.ToArray();

    /// <summary>
    /// Converts a comma seperated string into a list of XDecimals. Strings
    /// are assumed to be serialized using the Invariant culture.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static System.Collections.Generic.List<XDecimal<DecimalParams>>? ListFromInvariantString(string? value)
    {
        // Null gives null; blank gives an empty list.
        if (value is null)
            return null;
        System.Collections.Generic.List<XDecimal<DecimalParams>> ret = [];
        if (string.IsNullOrWhiteSpace(value))
            return ret;

        foreach (string v in value.Split(','))
        {
            // An entry that fails to parse is added as zero, so the list has one element per
            // comma-separated part: "1,,2" gives 1, 0, 2.
            TryParse(v, System.Globalization.CultureInfo.InvariantCulture, out var d);
            ret.Add(d);
        }

        return ret;
    }

    /// <summary>
    /// Two null arrays are equal; otherwise the lengths and every element must match.
    /// </summary>
    public static bool Equals(XDecimal<DecimalParams>[]? xd1, XDecimal<DecimalParams>[]? xd2)
    {
        if (xd1 is null && xd2 is null)
            return true;

        if (xd1 is null || xd2 is null)
            return false;

        if (xd1.Length != xd2.Length)
            return false;

        for (int i = 0; i < xd1.Length; i++)
        {
            if (xd1[i] != xd2[i])
                return false;
        }

        return true;
    }

    /// <summary>
    /// Scaled integer: the represented number times Params.PlacesMult. Equality, ordering and
    /// hashing use this field alone.
    /// </summary>
    private readonly long m_value;
    /// <summary>
    /// One params instance per closed generic type, created when that type is first used.
    /// </summary>
    public static readonly IDecimalParams Params = new DecimalParams();
    public static readonly XDecimal<DecimalParams> Zero = FromInternalValue(0);
}

/// <summary>
/// Extensions to IEnumerable to work with XDecimal.
/// </summary>
public static class XDecimalExtensions
{
    public static XDecimal<DecimalParams> Sum<DecimalParams>(this System.Collections.Generic.IEnumerable<XDecimal<DecimalParams>> enm)
        where DecimalParams : IDecimalParams, new()
    {
        // An empty sequence sums to zero.
        XDecimal<DecimalParams> rv = new();
        foreach (XDecimal<DecimalParams> d in enm)
            rv+= d;
        return rv;
    }

    /// <summary>
    /// Appends invariant formatted values to string builder.
    /// </summary>
    /// <param name="vals"></param>
    /// <param name="sb"></param>
    public static void AppendAsInvariantCsv<DecimalParams>(this System.Collections.Generic.IEnumerable<XDecimal<DecimalParams>> vals, System.Text.StringBuilder sb)
        where DecimalParams : IDecimalParams, new()
    {
        bool first = true;
        foreach (var v in vals)
        {
            if (first)
                first = false;
            else
                sb.Append(',');
            // Invariant formatting lets ListFromInvariantString read the output back.
            sb.Append(v.ToInvariantString());
        }
    }

    /// <summary>
    /// Returns invariant formatted values in CSV format.
    /// </summary>
    /// <param name="vals"></param>
    /// <returns></returns>
    public static string ToInvariantCsv<DecimalParams>(this System.Collections.Generic.IEnumerable<XDecimal<DecimalParams>> vals)
        where DecimalParams : IDecimalParams, new()
    {
        // An empty sequence gives an empty string, which ListFromInvariantString reads back as an
        // empty list.
        if (vals.Count() == 0)
            return "";

        System.Text.StringBuilder sb = new();

        vals.AppendAsInvariantCsv<DecimalParams>(sb);

        return sb.ToString();
    }
}
