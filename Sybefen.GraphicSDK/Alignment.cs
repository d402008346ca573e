namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents a text alignment.
    /// </summary>
    public enum Alignment
    {
        /// <summary>
        /// Left aligned.
        /// </summary>
        Left = 1,

        /// <summary>
        /// Center aligned.
        /// </summary>
        Center,

        /// <summary>
        /// Right aligned.
        /// </summary>
        Right
    }
}
