namespace EllipsePathControl
{
    /// <summary>
    /// Where <see cref="TextBoxWithEllipsis"/> shortens a long text.
    /// </summary>
    public enum EllipsisPlacement
    {
        /// <summary>
        /// At the start.
        /// </summary>
        Left,

        /// <summary>
        /// In the middle.
        /// </summary>
        Center,

        /// <summary>
        /// At the end.
        /// </summary>
        Right,
    }
}
