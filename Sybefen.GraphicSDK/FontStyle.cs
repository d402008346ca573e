namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Font's style.
    /// </summary>
    public enum FontStyle
    {
        /// <summary>
        /// Represents a Normal font.
        /// </summary>
        Normal,

        /// <summary>
        /// Represents an Italic font.
        /// </summary>
        Italic
    }
}
