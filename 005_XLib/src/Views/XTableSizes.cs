namespace XLib.Views
{
    /// <summary>
    /// Row height or column width that XTableLayout sizes to the cell's content.
    /// </summary>
    public static class XSize
    {
        public const float HeightOfContent = -1f;
    }

    /// <summary>
    /// Row height or column width that XTableLayout expands to share the space left over.
    /// </summary>
    public static class XProportionalSize
    {
        public const float Expand2 = -2f;
    }
}
