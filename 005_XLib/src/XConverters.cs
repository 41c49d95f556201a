namespace XLib;

/// <summary>
/// Collection of useful XAML value converters.
/// </summary>
public static class XConverters
{
    /// <summary>
    /// Null, or a ToString that returns null, gives an empty string.
    /// </summary>
    public static string ToString(object? obj)
    {
        string? ret = obj?.ToString();
        return ret ?? "";
    }

    /// <summary>
    /// Returns a string that contains obj quoted.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static string ToQuotedString(object? obj) =>
        obj is null ? "\"\"" : "\"" + obj.ToString() + "\"";

    /// <summary>
    /// Returns true if obj not null.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static object IsNotNull(object? obj) => obj is null ? false : true;

    /// <summary>
    /// Returns true if the object is false.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static object NotTrue(object? obj)
    {
        // Null counts as not true. A non-bool fails the assertion and yields false.
        if (obj is null)
            return true;
        if (!XLog.Assert(obj is bool))
            return false;
        return (bool?)obj != true;
    }

    /// <summary>
    /// Returns true if the given string is neither null nor empty.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static object StringNotNullOrEmpty(object? obj) =>
        !string.IsNullOrEmpty(obj?.ToString());

    /// <summary>
    /// Converts a value to a formated int string or returns a empty string is
    /// not possible.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static string FormatInt(object? obj)
    {
        if (obj is null)
            return "";

        // Only a boxed int is formatted; long, double or numeric strings give an empty string.
        if(obj is int)
            return ((int)obj).ToString("N0");

        // Didn't work
        return "";
    }
}
