namespace XLib.Views
{
    /// <summary>
    /// Window orientation
    /// </summary>
    public enum XOrientation {
        /// <summary>
        /// Horizontal is the first member and therefore the default value of an unset orientation.
        /// </summary>
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Mouse button
    /// </summary>
    public enum XMouseButton
    {
        /// <summary>
        /// None is the default value, so an unset button reads as no button pressed.
        /// </summary>
        None,
        Left,
        Right
    }
}
