namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents a Font Weight.
    /// </summary>
    public enum FontWeight
    {
        /// <summary>
        /// Represents a Normal weight.
        /// </summary>
        Normal,

        /// <summary>
        /// Represents a Bold weight.
        /// </summary>
        Bold
    }
}
